/*
 * Drives the robot's text commands over member connections: help, list, notify with and without a
 * quick ID, chat, and how plain text and FILE lines are handled under the team's message and file
 * settings. Each test first reads TestEnv.Team only for its getter, which sets up the shared
 * environment once and brings the team online; the ToString result is thrown away. Settings
 * changed here belong to the shared team and carry over to later tests unless set back.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TeamMSN.v3.Standand;
using Xunit;

namespace TeamMSN.Tests
{
    public class RobotTests
    {
        [Fact]
        public void HelpAnswersAnItemByNumberAndLeavesWithB()
        {
            TestEnv.Team.ToString();
            using (Member a = new Member("helpa"))
            {
                Assert.Contains(TestEnv.Str(Utils.ConstStringType.HELP_MENU), a.Say("help", TestEnv.Str(Utils.ConstStringType.HELP_ROOT_TIP)));
                Assert.Contains(TestEnv.Str(Utils.ConstStringType.HELP_NOFITY), a.Say("3", TestEnv.Str(Utils.ConstStringType.HELP_ITEM_TIP)));
                // A word that is not an item number keeps the help prompt; B in capitals leaves
                // help.
                a.Say("what", TestEnv.Str(Utils.ConstStringType.HELP_ROOT_TIP));
                a.Say("B", TestEnv.Str(Utils.ConstStringType.ROOT_TIP));
                // Out of help, list is a command again, in the one-letter form the help names too.
                a.Say("L", "helpa <");
                // n, c and M reach notify, chat and the message board; c gets the
                // no-one-else-online reply, as no other member is connected here.
                a.Say("n", TestEnv.Str(Utils.ConstStringType.NOTIFY_INPUT_INFO));
                a.Say("c", TestEnv.Str(Utils.ConstStringType.CHAT_NO_OTHER_ONLINE));
                a.Say("M", TestEnv.Str(Utils.ConstStringType.MSG_ROOT_TIP));
            }
        }

        [Fact]
        public void ListShowsEveryContactWithItsState()
        {
            TestEnv.Team.ToString();
            // gone signs in and out at once, so it is a known contact that is offline.
            new Member("gone").Dispose();
            using (Member a = new Member("lista"))
            {
                // Expect stops at lista's own line, so the check holds only if gone's line is
                // listed before it.
                Assert.Contains("gone <gone@example.com> offline", a.Say("list", "lista <lista@example.com> online"));
            }
        }

        [Fact]
        public void NotifyReachesTheOthersAndIsKept()
        {
            TestEnv.Team.ToString();
            using (Member a = new Member("nota"))
            using (Member b = new Member("notb"))
            using (Member c = new Member("notc"))
            {
                a.Say("notify", TestEnv.Str(Utils.ConstStringType.NOTIFY_INPUT_INFO));
                a.Say("notify the build is green", TestEnv.Str(Utils.ConstStringType.NOTIFY_SUCESSED_POSITION));
                // The header naming nota and the Bulletin Board comes before the text in what b
                // reads.
                Assert.Contains("nota notify in the Bulletin Board", b.Expect("the build is green"));
                c.Expect("the build is green");
                ListView notifies = TestEnv.Field<ListView>(TeamMSNApp.frmMain, "lsvNotifies");
                // The notice list fills from another thread; its first row has the sender's
                // address as text and the notice in sub-item 2.
                Assert.True(TestEnv.Wait(() => notifies.Items.Count > 0 && notifies.Items[0].SubItems[2].Text == "the build is green"));
                Assert.Equal("nota@example.com", notifies.Items[0].Text);
            }
        }

        [Fact]
        public void NotifyToAQuickIdReachesOnlyThatSubGroupOrContact()
        {
            Team team = TestEnv.Team;
            using (Member a = new Member("qida"))
            using (Member b = new Member("qidb"))
            using (Member c = new Member("qidc"))
            {
                team.Excute("insert into groups(groupname,intro) values('qid','')");
                string id = team.getQueryStr("select id from groups where groupname='qid'");
                // b alone is put in the group; the group's quick ID row stores the group id in
                // idemail with type 1, while c's row stores its address with type 0.
                team.Excute("insert into groupmember(groupid,email) values(?,?)", int.Parse(id), b.Mail);
                team.Excute("insert into quickid(idemail,quickid,type) values(?,'qgrp',1)", id);
                team.Excute("insert into quickid(idemail,quickid,type) values(?,'qc',0)", c.Mail);

                a.Say("notify -qgrp for the group", TestEnv.Str(Utils.ConstStringType.NOTIFY_SUCESSED_POSITION));
                b.Expect("for the group");
                a.Say("notify -qc for c", TestEnv.Str(Utils.ConstStringType.NOTIFY_SUCESSED_POSITION));
                // A member's lines arrive in order, so had the notice for c reached b, it would be
                // read before b's own list line.
                Assert.DoesNotContain("for c", b.Say("list", "qidb <"));
                Assert.DoesNotContain("for the group", c.Expect("for c"));
            }
        }

        [Fact]
        public void ChatRelaysLinesAndUnderOption1OnlyTheOpenerEndsIt()
        {
            Team team = TestEnv.Team;
            using (Member a = new Member("chata"))
            {
                a.Say("chat", TestEnv.Str(Utils.ConstStringType.CHAT_NO_OTHER_ONLINE));
                using (Member b = new Member("chatb"))
                using (Member c = new Member("chatc"))
                {
                    CheckBox allowLeave = TestEnv.Field<CheckBox>(TeamMSNApp.frmMain, "chkAllowLeave");
                    allowLeave.Checked = true;
                    a.Say("chat", TestEnv.Str(Utils.ConstStringType.CHAT_OPTION_SELECT));
                    // Answering 3 brings the option prompt again; 1 then opens the chat for all
                    // three, and the chat line names them.
                    a.Say("3", TestEnv.Str(Utils.ConstStringType.CHAT_OPTION_SELECT));
                    a.Say("1", "Chat: chata, chatb, chatc");
                    // Option 1 turns leaving off: the team's flag at once, and the window's
                    // checkbox on another thread, hence the Wait.
                    Assert.False(team.isAllowUserLeaveOnChat);
                    Assert.True(TestEnv.Wait(() => !allowLeave.Checked));
                    b.Expect("Chat:");
                    c.Expect("Chat:");
                    b.Send("hello all");
                    a.Expect("chatb: hello all");
                    c.Expect("chatb: hello all");
                    // Under option 1, b's b is refused; only chata's b ends the chat, returning
                    // all three to the root prompt.
                    b.Say("b", "You can leave the chat only when chata closes it.");
                    c.Send("still here");
                    b.Expect("chatc: still here");
                    a.Send("b");
                    foreach (Member member in new Member[] { a, b, c })
                    {
                        member.Expect(TestEnv.Str(Utils.ConstStringType.ROOT_TIP));
                    }
                    b.Say("list", "chatb <");
                }
            }
        }

        [Fact]
        public void PlainTextFollowsTheMessageSetting()
        {
            Team team = TestEnv.Team;
            using (Member a = new Member("texta"))
            using (Member b = new Member("textb"))
            {
                team.setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE);
                a.Send("good morning");
                b.Expect("texta: good morning");

                team.setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType.AS_A_NOTIFY_MESSAGE);
                // In notify mode the robot confirms, and what b reads holds the whole line, -now
                // included.
                a.Say("deploy -now at noon", TestEnv.Str(Utils.ConstStringType.NOTIFY_SUCESSED_POSITION));
                b.Expect("deploy -now at noon");

                team.setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType.AS_A_LEAVE_MESSAGE);
                a.Say("call me later", TestEnv.Str(Utils.ConstStringType.MSG_ADD_SUCEED_INFO));
                Assert.True(team.isExist("select id from message where sender=? and content=?", a.Mail, "call me later"));

                team.setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType.WAIT_USER_CHOICE);
                // While waiting for the user's choice, plain text is answered as an unknown
                // command, then the main menu; chat mode is set back after.
                Assert.Contains(TestEnv.Str(Utils.ConstStringType.COMMAND_UNKNOW), a.Say("anything", TestEnv.Str(Utils.ConstStringType.MAIN_MENU)));
                team.setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE);
            }
        }

        [Fact]
        public void FilesFollowTheFileSetting()
        {
            Team team = TestEnv.Team;
            // FILE lines carry the file name and the content in base64, here the UTF-8 bytes of
            // spec.
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes("spec"));
            using (Member a = new Member("filea"))
            using (Member b = new Member("fileb"))
            {
                team.setReceiveFileAction(TeamMSNApp.ReceiveFileActionType.AS_A_SHARE_FILE_TO_LIBRERY);
                a.Say("FILE store.txt " + data, TestEnv.Str(Utils.ConstStringType.DOC_ADD_SUCCESS));
                Assert.Equal("spec", File.ReadAllText(team.FileStoreDir + TeamMSNApp.PathSeperator + "store.txt"));

                team.setReceiveFileAction(TeamMSNApp.ReceiveFileActionType.AS_A_GROUP_SEND_FILE);
                a.Say("FILE group.txt " + data, TestEnv.Str(Utils.ConstStringType.DOC_ADD_SUCCESS));
                // In group-send mode the file goes to b as the same FILE line, with nothing about
                // store.txt before it, and is still kept in the store.
                Assert.DoesNotContain("store.txt", b.Expect("FILE group.txt " + data));
                Assert.True(File.Exists(team.FileStoreDir + TeamMSNApp.PathSeperator + "group.txt"));

                team.setReceiveFileAction(TeamMSNApp.ReceiveFileActionType.WAIT_USER_CHOICE);
                a.Send("FILE asked.txt " + data);
                // The list reply follows the FILE line, so the robot has handled it before the
                // check that nothing was stored.
                a.Say("list", "filea <");
                Assert.False(File.Exists(team.FileStoreDir + TeamMSNApp.PathSeperator + "asked.txt"));
            }
        }
    }
}
