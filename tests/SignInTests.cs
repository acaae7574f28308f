/*
 * Checks signing in and out: the team's state, database and file store, members going on and
 * offline, the window's sign-in button and saved account, a taken port, an ended trial, refused
 * register codes, and leaving the program from the tray. Tests that take the team offline leave it
 * so; the next read of TestEnv.Team brings it online again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TeamMSN.v3.Standand;
using Xunit;

namespace TeamMSN.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInBringsMembersOnlineAndSignOutTakesThemOff()
        {
            Team team = TestEnv.Team;
            Assert.Equal(TeamMSNApp.StateType.STATE_ONLINE, TeamMSNApp.state);
            Assert.True(File.Exists(Path.Combine(TeamMSNApp.BaseDir, team.Name, TeamMSNApp.DBName)));
            Assert.True(Directory.Exists(team.FileStoreDir));

            Member alice = new Member("alice");
            // The member is online at once, since its constructor waits for the main menu; Dispose
            // in turn waits for offline.
            Assert.True(TestEnv.Contact(alice.Mail).Online);
            alice.Dispose();
            Assert.False(TestEnv.Contact(alice.Mail).Online);

            Member bob = new Member("bob");
            team.Offline();
            Assert.Equal(TeamMSNApp.StateType.STATE_OFFLINE, TeamMSNApp.state);
            // Signing out reaches the members on another thread, so Wait polls; with the port
            // closed, nothing accepts a new connection.
            Assert.True(TestEnv.Wait(() => !TestEnv.Contact(bob.Mail).Online));
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", TestEnv.Port));
        }

        [Fact]
        public void TheWindowSignsInRemembersTheAccountAndSignsOut()
        {
            // One button signs in and out: offline first makes this click a sign-in, and the
            // second click below signs out.
            TestEnv.Team.Offline();
            FrmMain frm = TeamMSNApp.frmMain;
            TestEnv.Field<TextBox>(frm, "txtMSNId").Text = "robot@example.com";
            TestEnv.Field<TextBox>(frm, "txtPassword").Text = "secret";
            TestEnv.Field<CheckBox>(frm, "chkRemeberAccount").Checked = true;
            TestEnv.Call(frm, "btSignIn_Click");
            Assert.Equal(TeamMSNApp.StateType.STATE_ONLINE, TeamMSNApp.state);
            Assert.Equal("robot@example.com", TeamMSNApp.CurrentTeam.MSNId);
            RegistryKey rk = Utils.getConfigValues(TeamMSNApp.ConfigRegDir);
            Assert.Equal("robot@example.com", rk.GetValue("MSNId"));
            Assert.Equal("secret", Utils.Decrypt(rk.GetValue("MSNPassword").ToString()));
            Assert.Equal("true", rk.GetValue("IsRemeberAccount"));
            rk.Close();

            TestEnv.Call(frm, "btSignIn_Click");
            Assert.Equal(TeamMSNApp.StateType.STATE_OFFLINE, TeamMSNApp.state);
        }

        [Fact]
        public void SignInFailsOfflineWhenThePortIsTaken()
        {
            Team team = TestEnv.Team;
            team.Offline();
            TcpListener taken = new TcpListener(IPAddress.Loopback, TestEnv.Port);
            taken.Start();
            try
            {
                team.Online();
                Assert.Equal(TeamMSNApp.StateType.STATE_OFFLINE, TeamMSNApp.state);
            }
            finally
            {
                taken.Stop();
            }
        }

        [Fact]
        public void AnEndedTrialKeepsTheTeamOffline()
        {
            Team team = TestEnv.Team;
            team.Offline();
            int days = TeamMSNApp.availableDay;
            // Zero days left ends the trial, which shows the register form and keeps Online from
            // listening; the days are restored in finally.
            TeamMSNApp.availableDay = 0;
            try
            {
                Assert.True(TeamMSNApp.isShowRegisterForm);
                team.Online();
                Assert.Equal(TeamMSNApp.StateType.STATE_OFFLINE, TeamMSNApp.state);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", TestEnv.Port));
            }
            finally
            {
                TeamMSNApp.availableDay = days;
            }
        }

        [Fact]
        public void EmptyAndMadeUpRegisterCodesAreRefused()
        {
            Team team = TestEnv.Team;
            // An empty code, one that is not base64 and a made-up base64 one are all refused, and
            // the trial goes on.
            Assert.False(TeamMSNApp.checkRegCode("someone", ""));
            Assert.False(TeamMSNApp.checkRegCode("someone", "not base64!"));
            Assert.False(TeamMSNApp.checkRegCode("someone", Convert.ToBase64String(new byte[64])));
            Assert.True(TeamMSNApp.isShowRegisterForm);
            Assert.True(TeamMSNApp.availableDay > 0);
        }

        [Fact]
        public void ExitFromTheTrayWithTheRegisterFormOpenEndsTheProgram()
        {
            // The program starts by its Main in a domain of its own, as in a process of its own.
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            // The new domain has the same setup, so it loads the same assemblies but keeps its own
            // static state, and Main's fields do not touch the shared team.
            AppDomain domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            Thread program = new Thread(() => domain.DoCallBack(StartAndExitWhileTheRegisterFormIsOpen));
            program.IsBackground = true;
            program.Start();
            try
            {
                // Join returning within 30 seconds shows Main returned; the flag shows it got
                // there by the tray's exit.
                Assert.True(program.Join(30000));
                Assert.Equal(true, domain.GetData("exited"));
            }
            finally
            {
                // Environment variables are process-wide, so the registry path the program domain
                // changes is put back for the other tests.
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            }
        }

        private static void StartAndExitWhileTheRegisterFormIsOpen()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "teammsn-test-" + Guid.NewGuid().ToString("N")));
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer();
            user.Interval = 100;
            // The Windows Forms timer ticks on the message loop Main runs and, every 100 ms, plays
            // the user who exits once the register form is visible.
            user.Tick += (sender, e) =>
            {
                if (TeamMSNApp.frmRegister != null && TeamMSNApp.frmRegister.Visible)
                {
                    // The timer stops first so no later tick repeats the exit, and the flag is set
                    // before the exit call runs.
                    user.Stop();
                    AppDomain.CurrentDomain.SetData("exited", true);
                    TestEnv.Call(TeamMSNApp.frmTrayIcon, "mnuExit_Click");
                }
            };
            user.Start();
            typeof(TeamMSNApp).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }
    }
}
