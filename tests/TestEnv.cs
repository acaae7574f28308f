/*
 * Builds one running program shared by all tests and gives them ways to act as its users. The Team
 * getter does the setup once, in a temporary folder with its own Mono registry and a fixed port,
 * then on every read puts the team online if it is not. Member speaks lines over TCP to the
 * robot's port, Field and Call reach private members by reflection, and Wait polls while pumping
 * the UI.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using DotMSN;
using TeamMSN.v3.Standand;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeamMSN.Tests
{
    /// <summary>
    /// Starts the program's parts as Main does, in a temporary folder and registry, behind the trial.
    /// </summary>
    public static class TestEnv
    {
        public const int Port = 18631;
        private static string baseDir;

        public static Team Team
        {
            get
            {
                if (baseDir == null)
                {
                    baseDir = Path.Combine(Path.GetTempPath(), "teammsn-test-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(baseDir);
                    // The registry path and port are set before anything reads the registry or
                    // starts the server.
                    Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(baseDir, "registry"));
                    Environment.SetEnvironmentVariable("MSN_PORT", "" + Port);
                    TeamMSNApp.BaseDir = baseDir;
                    TeamMSNApp.Templet = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templet");
                    TeamMSNApp.ConfigRegDir = TeamMSNApp.BaseRegDir + TeamMSNApp.PathSeperator + "Setting";
                    Utils.createSubReg(TeamMSNApp.ConfigRegDir);
                    TeamMSNApp.Server = GroupServer.getInstance();
                    TeamMSNApp.CurrentTeam = new Team("robot@example.com", "secret");
                    TeamMSNApp.CurrentTeam.Setup();
                    TeamMSNApp.frmMain = new FrmMain();
                    TeamMSNApp.checkRegCode(TeamMSNApp.RegisterId, TeamMSNApp.RegisterCode);
                }
                if (TeamMSNApp.state != TeamMSNApp.StateType.STATE_ONLINE)
                {
                    TeamMSNApp.CurrentTeam.Online();
                }
                return TeamMSNApp.CurrentTeam;
            }
        }

        /// <summary>
        /// The first line of one of the robot's strings.
        /// </summary>
        public static string Str(Utils.ConstStringType type)
        {
            // Split at the first carriage return, e.g. "Menu\r\nmore" gives "Menu"; a string with
            // none comes back whole.
            return Utils.getConstStr(type).Split('\r')[0];
        }

        public static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields declared on the owner's runtime type are found; a
            // wrong name makes GetField return null and this line throw.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Call(object owner, string name)
        {
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
        }

        public static Contact Contact(string mail)
        {
            // Null when the address is not among the proxy's contacts.
            foreach (Contact contact in TeamMSNApp.CurrentTeam.Proxy.getContacts())
            {
                if (contact.Mail == mail)
                {
                    return contact;
                }
            }
            return null;
        }

        /// <summary>
        /// Waits up to five seconds for a condition that another thread makes true.
        /// </summary>
        public static bool Wait(Func<bool> condition)
        {
            // At most 100 rounds 50 ms apart; DoEvents runs the window's queued updates, and the
            // last check decides the result.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }
    }

    /// <summary>
    /// A team member on the DotMSN stand-in's connection, as with nc.
    /// </summary>
    public class Member : IDisposable
    {
        public readonly string Mail;
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;

        public Member(string name)
        {
            Mail = name + "@example.com";
            client = new TcpClient("127.0.0.1", TestEnv.Port);
            // With a 5 s receive timeout, ReadLine throws instead of hanging when the robot stays
            // silent.
            client.ReceiveTimeout = 5000;
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            // No byte-order mark, so the first line sent, the address, reaches the robot without
            // leading BOM bytes.
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            writer.AutoFlush = true;
            Send(Mail);
            Expect(TestEnv.Str(Utils.ConstStringType.MAIN_MENU));
        }

        public void Send(string line)
        {
            writer.Write(line + "\n");
        }

        /// <summary>
        /// Reads until a line holds the text; returns all that was read.
        /// </summary>
        public string Expect(string text)
        {
            StringBuilder read = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                read.Append(line).Append('\n');
                // Expected text is trimmed, so leading or trailing spaces in a prompt don't
                // matter; inner spaces still do.
                if (line.Contains(text.Trim()))
                {
                    return read.ToString();
                }
            }
            throw new Exception("closed before \"" + text + "\"; read: " + read);
        }

        public string Say(string line, string expected)
        {
            Send(line);
            return Expect(expected);
        }

        public void Dispose()
        {
            client.Close();
            // Returns after the robot shows the member offline or after Wait's time runs out.
            TestEnv.Wait(() => !TestEnv.Contact(Mail).Online);
        }
    }
}
