/*
 * Drives the robot's message board over member connections: each Say sends a line and reads up to
 * the expected prompt, and the text read on the way is checked. EmptyBoard clears the message
 * table and makes boarda the admin, so each test starts from no messages, with a getting the admin
 * prompt and b the plain one. Pages run newest first and show page/total, two spaces and the
 * sender.
 */
using System.Windows.Forms;
using TeamMSN.v3.Standand;
using Xunit;

namespace TeamMSN.Tests
{
    public class MessageBoardTests
    {
        private static readonly string Tip = TestEnv.Str(Utils.ConstStringType.MSG_ROOT_TIP);
        private static readonly string AdminTip = TestEnv.Str(Utils.ConstStringType.MSG_ROOT_TIP_ADMIN);

        private static Team EmptyBoard()
        {
            Team team = TestEnv.Team;
            team.Excute("delete from message");
            team.adminAccount = "boarda@example.com";
            return team;
        }

        [Fact]
        public void MembersAddMessagesAndPageThroughThem()
        {
            EmptyBoard();
            using (Member a = new Member("boarda"))
            using (Member b = new Member("boardb"))
            {
                Assert.Contains("There is no message.", b.Say("message", Tip));
                b.Say("a", TestEnv.Str(Utils.ConstStringType.MSG_ADD_INPUT_INFO));
                Assert.Contains("1/1  boardb@example.com", b.Say("first from b", Tip));
                b.Say("a", TestEnv.Str(Utils.ConstStringType.MSG_ADD_INPUT_INFO));
                // Blank text is refused with the failed notice, and the board prompt returns.
                Assert.Contains(TestEnv.Str(Utils.ConstStringType.MSG_ADD_FAILED_INFO), b.Say("  ", Tip));

                a.Say("msg", AdminTip);
                a.Say("a", TestEnv.Str(Utils.ConstStringType.MSG_ADD_INPUT_INFO));
                // a's message is the newest, so it is page 1 of 2; n moves to b's older one, n on
                // the last page stays at 2/2, and p goes back.
                Assert.Contains("1/2  boarda@example.com", a.Say("second from a", AdminTip));
                Assert.Contains("first from b", a.Say("n", AdminTip));
                Assert.Contains("2/2", a.Say("n", AdminTip));
                Assert.Contains("second from a", a.Say("p", AdminTip));
                a.Say("b", TestEnv.Str(Utils.ConstStringType.ROOT_TIP));

                ListView messages = TestEnv.Field<ListView>(TeamMSNApp.frmMain, "lsvMessages");
                // The window's list fills from another thread; its first row is the newest
                // message, with the text in sub-item 2.
                Assert.True(TestEnv.Wait(() => messages.Items.Count == 2 && messages.Items[0].SubItems[2].Text == "second from a"));
            }
        }

        [Fact]
        public void SearchShowsOnlyTheMatchingMessages()
        {
            Team team = EmptyBoard();
            foreach (string text in new string[] { "apple pie", "banana", "apple tart" })
            {
                team.Excute("insert into message(sender,content,sendtime) values('x@example.com',?,'2026-12-01 10:00:00')", text);
            }
            using (Member b = new Member("boardb"))
            {
                b.Say("msg", Tip);
                b.Say("s", TestEnv.Str(Utils.ConstStringType.MSG_SEARCH_INPUT_INFO));
                // Both apple messages share one send time, and apple tart, inserted last, is shown
                // first; n then reaches 2/2 because two messages match.
                Assert.Contains("apple tart", b.Say("apple", Tip));
                Assert.Contains("2/2", b.Say("n", Tip));
                // The two replies are joined so the not-found text counts in either; the calls run
                // left to right.
                Assert.Contains("No message holds", b.Say("s", TestEnv.Str(Utils.ConstStringType.MSG_SEARCH_INPUT_INFO)) + b.Say("cherry", Tip));
                Assert.Contains("1/3", b.Say("b", Tip));
            }
        }

        [Fact]
        public void OnlyTheAdminDeletesAndOnlyAfterYes()
        {
            Team team = EmptyBoard();
            team.Excute("insert into message(sender,content,sendtime) values('x@example.com','old','2026-12-01 10:00:00')");
            team.Excute("insert into message(sender,content,sendtime) values('x@example.com','new','2026-12-02 10:00:00')");
            using (Member a = new Member("boarda"))
            using (Member b = new Member("boardb"))
            {
                b.Say("msg", Tip);
                // b is not the admin, so d brings no delete prompt.
                Assert.DoesNotContain(TestEnv.Str(Utils.ConstStringType.MSG_DEL_INPUT_INFO), b.Say("d", Tip));

                a.Say("msg", AdminTip);
                a.Say("d", TestEnv.Str(Utils.ConstStringType.MSG_DEL_INPUT_INFO));
                a.Say("n", TestEnv.Str(Utils.ConstStringType.MSG_DEL_FAILED_INFO));
                a.Say("d", TestEnv.Str(Utils.ConstStringType.MSG_DEL_INPUT_INFO));
                a.Say("y", TestEnv.Str(Utils.ConstStringType.MSG_DEL_SUCEED_INFO));
                // n declined the first delete; after y the newest message, new, is gone and only
                // old remains, as page 1 of 1.
                Assert.Contains("1/1  x@example.com", a.Expect(AdminTip));
                Assert.Equal("old", team.getQueryStr("select content from message"));
            }
        }
    }
}
