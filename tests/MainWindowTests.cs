/*
 * Drives the main window and its dialogs by reflection, setting private controls and calling click
 * handlers, against the single running team that TestEnv shares with all tests. The first test
 * gives a member a quick ID, builds a group with its own quick ID, clears that ID and watches a
 * member go offline. The second changes settings, checks the registry, then builds a new Team and
 * FrmMain as a next start would and reads the settings back.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using TeamMSN.v3.Standand;
using Xunit;

namespace TeamMSN.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// True when some row's sub-items from index 1 on equal the cells in order, so the row's
        /// own text at index 0 is not compared and sub-items past the cells are ignored;
        /// Shows(contacts, mail, "Online", "d1") compares sub-items 1, 2 and 3.
        /// </summary>
        private static bool Shows(ListView lsv, params string[] cells)
        {
            foreach (ListViewItem itm in lsv.Items)
            {
                bool all = true;
                for (int i = 0; i < cells.Length; i++)
                {
                    all = all && itm.SubItems[i + 1].Text == cells[i];
                }
                if (all)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void QuickIdsAndSubGroupsShowInTheMainWindow()
        {
            Team team = TestEnv.Team;
            ListView contacts = TestEnv.Field<ListView>(TeamMSNApp.frmMain, "lsvContacts");
            using (Member dev1 = new Member("dev1"))
            {
                Member dev2 = new Member("dev2");
                FrmContactId frmId = new FrmContactId();
                frmId.setValue(dev1.Mail, 0);
                // The spaces around the ID let the check below show that the saved quick ID is
                // trimmed to "d1".
                TestEnv.Field<TextBox>(frmId, "txtId").Text = " d1 ";
                TestEnv.Call(frmId, "btOK_Click");
                TeamMSNApp.reloadContacts();
                Assert.True(Shows(contacts, dev1.Mail, "Online", "d1"));

                FrmGroupDetail frmGroup = new FrmGroupDetail();
                frmGroup.doNew();
                frmGroup.Show();
                foreach (ListViewItem itm in TestEnv.Field<ListView>(frmGroup, "lsvContacts").Items)
                {
                    // Each contact row's Tag holds its address, so only the two members' rows end
                    // up selected for the add.
                    itm.Selected = itm.Tag.Equals(dev1.Mail) || itm.Tag.Equals(dev2.Mail);
                }
                TestEnv.Call(frmGroup, "btAdd_Click");
                TestEnv.Field<TextBox>(frmGroup, "txtGroupName").Text = "devs";
                TestEnv.Field<TextBox>(frmGroup, "txtQuickId").Text = "grp";
                TestEnv.Call(frmGroup, "btSave_Click");
                TeamMSNApp.frmMain.reloadGroups();
                ListView groups = TestEnv.Field<ListView>(TeamMSNApp.frmMain, "lsvGroups");
                Assert.Equal("devs", groups.Items[0].Text);
                Assert.Equal("grp", groups.Items[0].SubItems[1].Text);
                // The group's Tag holds its id as text, and getQueryStr returns the count as a
                // string, so two members added reads "2".
                Assert.Equal("2", team.getQueryStr("select count(*) from groupmember where groupid=?", int.Parse(groups.Items[0].Tag.ToString())));
                // Editing the group with no quick ID clears the one it had.
                frmGroup = new FrmGroupDetail();
                frmGroup.doEditGroup(int.Parse(groups.Items[0].Tag.ToString()));
                Assert.Equal("grp", TestEnv.Field<TextBox>(frmGroup, "txtQuickId").Text);
                TestEnv.Field<TextBox>(frmGroup, "txtQuickId").Text = "";
                TestEnv.Call(frmGroup, "btSave_Click");
                TeamMSNApp.frmMain.reloadGroups();
                Assert.Equal("", groups.Items[0].SubItems[1].Text);

                dev2.Dispose();
                // Going offline is seen on another thread, so Wait polls; the row is expected to
                // stay listed and read Offline.
                Assert.True(TestEnv.Wait(() => Shows(contacts, dev2.Mail, "Offline")));
            }
        }

        [Fact]
        public void ChangedSettingsAreShownAgainAtTheNextStart()
        {
            Team team = TestEnv.Team;
            FrmMain frm = TeamMSNApp.frmMain;
            TestEnv.Field<CheckBox>(frm, "chkAutoRun").Checked = true;
            TestEnv.Field<CheckBox>(frm, "chkShowMainWindow").Checked = true;
            TestEnv.Field<CheckBox>(frm, "chkAutoSignIn").Checked = false;
            TestEnv.Field<CheckBox>(frm, "chkAllowLeave").Checked = false;
            TestEnv.Field<ComboBox>(frm, "cboMessageAction").SelectedIndex = 2;
            TestEnv.Field<ComboBox>(frm, "cboFileAction").SelectedIndex = 0;
            TestEnv.Field<TextBox>(frm, "txtAdminAccount").Text = "boss@example.com";

            RegistryKey rk = Utils.getConfigValues(TeamMSNApp.ConfigRegDir);
            Assert.Equal("true", rk.GetValue("IsShowMainWindow"));
            rk.Close();
            // The next start reads the team's settings anew, and the window shows them.
            Team next = new Team(team.MSNId, team.MSNPassword);
            typeof(Team).GetMethod("initTeamConfig", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(next, null);
            // FrmMain's constructor reads TeamMSNApp.CurrentTeam, so the new team stands in only
            // while the form is built, and finally puts the shared team back even if the
            // constructor throws.
            TeamMSNApp.CurrentTeam = next;
            try
            {
                frm = new FrmMain();
            }
            finally
            {
                TeamMSNApp.CurrentTeam = team;
            }
            Assert.True(TestEnv.Field<CheckBox>(frm, "chkAutoRun").Checked);
            Assert.False(TestEnv.Field<CheckBox>(frm, "chkAutoSignIn").Checked);
            Assert.False(TestEnv.Field<CheckBox>(frm, "chkAllowLeave").Checked);
            // Index 2 of the message combo, chosen above, maps to AS_A_LEAVE_MESSAGE; index 0 of
            // the file combo maps to AS_A_GROUP_SEND_FILE.
            Assert.Equal(TeamMSNApp.ReceiveMessageActionType.AS_A_LEAVE_MESSAGE, next.receiveMessageAction);
            Assert.Equal(2, TestEnv.Field<ComboBox>(frm, "cboMessageAction").SelectedIndex);
            Assert.Equal(TeamMSNApp.ReceiveFileActionType.AS_A_GROUP_SEND_FILE, next.receiveFileAction);
            Assert.Equal("boss@example.com", TestEnv.Field<TextBox>(frm, "txtAdminAccount").Text);

            // Unchecking autorun on the new form must take the program's value out of the Run key;
            // GetValue gives null for a missing value.
            TestEnv.Field<CheckBox>(frm, "chkAutoRun").Checked = false;
            rk = Utils.getConfigValues(TeamMSNApp.RunRegDir);
            Assert.Null(rk.GetValue(TeamMSNApp.AppName));
            rk.Close();
        }
    }
}
