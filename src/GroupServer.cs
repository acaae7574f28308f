/*
 * Runs each team member's commands as a small state machine, one step per incoming line. The
 * unfinished command of each member is kept in pending by mail address. MessageReceived takes the
 * entry out, runs one step through run, and puts it back only when that step returns true. Chats
 * are Chat objects shared by the pending commands of all their members, and the message board
 * keeps its place in the command's RetInt1, Data2 and RetString. Every entry point locks the
 * instance, so pending and chats change one event at a time. Replies go back through team.Proxy.
 */
using System;
using System.Collections;
using System.IO;
using System.Data.OleDb;
using DotMSN;

namespace TeamMSN.v3.Standand
{
    /// <summary>
    /// 团队机器人: answers the members' commands from the team's database. MSNProxy hands it each
    /// message and file from a member, and it replies through the proxy.
    /// </summary>
    public class GroupServer
    {
        /// <summary>
        /// The one shared robot, created on the first call to getInstance and returned by every
        /// later call.
        /// </summary>
        private static GroupServer instance = null;
        /// <summary>
        /// Each member's pending command, by address.
        /// </summary>
        private Hashtable pending = new Hashtable();

        /// <summary>
        /// 对话: who opened it and who is in it.
        /// </summary>
        private class Chat
        {
            /// <summary>
            /// This member's 'b', or this member going offline, ends the chat for everyone in it.
            /// </summary>
            public Contact Opener;
            /// <summary>
            /// Holds the opener too. Chat lines are relayed to these members, and leaveChat removes
            /// a member from here.
            /// </summary>
            public ArrayList Members = new ArrayList();
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static GroupServer getInstance()
        {
            if (instance == null)
            {
                instance = new GroupServer();
            }
            return instance;
        }

        #region 入口
        public void ContactOnline(Team team, Contact contact)
        {
            lock (this)
            {
                // The welcome and the main menu go as two separate messages. pending is not
                // touched, so a member who comes back online starts with no command.
                reply(team, contact, Utils.ConstStringType.CONTACT_JOINED_WELCOME_MSG);
                reply(team, contact, Utils.ConstStringType.MAIN_MENU);
                Utils.Log("Welcomed " + contact.Name + ".");
            }
        }

        public void ContactOffline(Team team, Contact contact)
        {
            lock (this)
            {
                // The entry is dropped in every state, so a half-finished help, board or notify
                // step is forgotten. Only a chat also needs leaveChat, which removes the member
                // from Chat.Members and ends the chat if the member opened it.
                Command cmd = (Command)pending[contact.Mail];
                pending.Remove(contact.Mail);
                if (cmd != null && cmd.State == Command.CommandState.CHAT)
                {
                    leaveChat(team, (Chat)cmd.RetObject1, contact);
                }
            }
        }

        /// <summary>
        /// A member's input: a new command, or the next step of the one pending for that member.
        /// </summary>
        public void MessageReceived(Team team, Contact contact, string text)
        {
            lock (this)
            {
                try
                {
                    // The member's pending command goes to Command.getCommand with the new text,
                    // or null when there is none. The State of the returned command picks the step
                    // that run takes.
                    Command cmd = Command.getCommand(pending[contact.Mail], contact, text);
                    // Removing the entry before run means that a step returning false, or one that
                    // throws, leaves no entry, so the member's next input starts afresh.
                    pending.Remove(contact.Mail);
                    if (run(team, cmd, text))
                    {
                        // For a new chat, doChatOption has already stored this same object under
                        // the sender's mail, so this line writes it again.
                        pending[contact.Mail] = cmd;
                    }
                }
                catch (Exception e)
                {
                    // The failure is only logged, and the member gets no reply.
                    Utils.Log("The robot failed on " + contact.Name + "'s input: " + e.Message);
                    Utils.error(e.ToString());
                }
            }
        }

        public void FileReceived(Team team, Contact contact, string fileName, byte[] data)
        {
            lock (this)
            {
                try
                {
                    // Keeps only the last part of the name the sender gave, so the file lands
                    // directly in FileStoreDir and not in a subfolder named by the sender.
                    fileName = Path.GetFileName(fileName);
                    // In this mode the offer is only logged: nothing is written, and the sender
                    // gets no reply.
                    if (team.receiveFileAction == TeamMSNApp.ReceiveFileActionType.WAIT_USER_CHOICE)
                    {
                        Utils.Log(contact.Name + " offered the file " + fileName + ".");
                        return;
                    }
                    // WriteAllBytes replaces any stored file of the same name.
                    File.WriteAllBytes(team.FileStoreDir + TeamMSNApp.PathSeperator + fileName, data);
                    if (team.receiveFileAction == TeamMSNApp.ReceiveFileActionType.AS_A_GROUP_SEND_FILE)
                    {
                        // The sender and offline members are left out. The file is already on disk
                        // before it is forwarded.
                        foreach (Contact other in onlineOthers(team, contact, null))
                        {
                            team.Proxy.SendFile(other, fileName, data);
                        }
                        Utils.Log(contact.Name + " sent the file " + fileName + " to the group.");
                    }
                    else
                    {
                        Utils.Log(contact.Name + " put the file " + fileName + " in the file store.");
                    }
                    // The same confirmation goes out whether the file was only stored or also sent
                    // on to the group.
                    reply(team, contact, Utils.ConstStringType.DOC_ADD_SUCCESS);
                }
                catch (Exception e)
                {
                    // Logged only. A failed write or send gets no reply to the sender.
                    Utils.Log("The file " + fileName + " from " + contact.Name + " was not kept: " + e.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs one step of a command; true while the command waits for more input.
        /// </summary>
        private bool run(Team team, Command cmd, string text)
        {
            // The state set by the previous step picks the handler. Each handler reads the
            // member's new input from cmd.Parameter1.
            switch (cmd.State)
            {
                case Command.CommandState.COMMAND_READY:
                    return runCommand(team, cmd, text);
                case Command.CommandState.HELP_ROOT_MENU:
                    return doHelpItem(team, cmd);
                case Command.CommandState.CHAT_OPTION_ONLINE:
                    return doChatOption(team, cmd);
                case Command.CommandState.CHAT:
                    return doChatLine(team, cmd);
                case Command.CommandState.MSG_VIEW:
                // Both views share doMsgView, which tells them apart only on 'b'.
                case Command.CommandState.MSG_SEARCH_VIEW:
                    return doMsgView(team, cmd);
                case Command.CommandState.MSG_NEW:
                    return doMsgNew(team, cmd);
                case Command.CommandState.MSG_DEL:
                    return doMsgDel(team, cmd);
                case Command.CommandState.MSG_SEARCH_INPUT:
                    return doMsgSearch(team, cmd);
            }
            // A state not listed ends the command, and no reply is sent.
            return false;
        }

        private bool runCommand(Team team, Command cmd, string text)
        {
            Contact sender = cmd.Sender;
            // A type not handled below falls through to doText, which treats the input as plain
            // text.
            switch (cmd.Type)
            {
                case Command.CommandType.TYPE_HELP:
                    cmd.State = Command.CommandState.HELP_ROOT_MENU;
                    showHelp(team, sender);
                    Utils.Log(sender.Name + " opened the help.");
                    return true;
                case Command.CommandType.TYPE_LIST:
                    // One line per contact, built by concatenation. TrimEnd drops the last "\r\n".
                    // An empty contact list sends an empty message.
                    string list = "";
                    foreach (Contact contact in team.Proxy.getContacts())
                    {
                        list += contact.Name + " <" + contact.Mail + "> " + (contact.Online ? "online" : "offline") + "\r\n";
                    }
                    send(team, sender, list.TrimEnd());
                    Utils.Log(sender.Name + " listed the contacts.");
                    // List and notify finish in one step, so nothing is kept in pending.
                    return false;
                case Command.CommandType.TYPE_NOTIFY:
                    // Data1 is the notice text. The targets come from the quick IDs in the
                    // parameters, or are every other online member when none are given.
                    doNotify(team, sender, cmd.Data1, getTargets(team, cmd));
                    return false;
                case Command.CommandType.TYPE_CHAT:
                    ArrayList targets = getTargets(team, cmd);
                    // The list is also empty when quick IDs were given but none of them matches an
                    // online member.
                    if (targets.Count == 0)
                    {
                        reply(team, sender, Utils.ConstStringType.CHAT_NO_OTHER_ONLINE);
                        return false;
                    }
                    // Parameter1 takes the next input, so the members are kept now.
                    cmd.RetObject1 = targets;
                    cmd.State = Command.CommandState.CHAT_OPTION_ONLINE;
                    reply(team, sender, Utils.ConstStringType.CHAT_OPTION_SELECT);
                    return true;
                case Command.CommandType.TYPE_MSG:
                    // An empty Data2 searches for "%%", which matches every message with content.
                    // RetInt1 = 0 is the newest message.
                    cmd.State = Command.CommandState.MSG_VIEW;
                    cmd.Data2 = "";
                    cmd.RetInt1 = 0;
                    showMessage(team, cmd);
                    Utils.Log(sender.Name + " opened the message board.");
                    return true;
            }
            doText(team, sender, text);
            return false;
        }

        #region 帮助
        private void showHelp(Team team, Contact contact)
        {
            // The four strings arrive as one message, one under the other.
            reply(team, contact, Utils.ConstStringType.HELP_TITLE, Utils.ConstStringType.HELP_ROOT_POSITION,
                Utils.ConstStringType.HELP_MENU, Utils.ConstStringType.HELP_ROOT_TIP);
        }

        private bool doHelpItem(Team team, Command cmd)
        {
            Utils.ConstStringType item;
            // Trim and ToLower let " B " act as "b".
            switch (cmd.Parameter1.Trim().ToLower())
            {
                case "1": item = Utils.ConstStringType.HELP_LIST; break;
                case "2": item = Utils.ConstStringType.HELP_CHAT; break;
                case "3": item = Utils.ConstStringType.HELP_NOFITY; break;
                case "4": item = Utils.ConstStringType.HELP_MSG_MENU; break;
                case "b":
                    reply(team, cmd.Sender, Utils.ConstStringType.ROOT_TIP);
                    Utils.Log(cmd.Sender.Name + " left the help.");
                    return false;
                default:
                    // Any other answer shows the menu again and keeps waiting.
                    showHelp(team, cmd.Sender);
                    return true;
            }
            // The command stays in HELP_ROOT_MENU, so the member can pick another item right away.
            reply(team, cmd.Sender, item, Utils.ConstStringType.HELP_ITEM_TIP);
            Utils.Log(cmd.Sender.Name + " read the help on " + item + ".");
            return true;
        }
        #endregion

        #region 通知、对话、文本
        /// <summary>
        /// Online members other than the sender; when mails is given, only those it holds.
        /// </summary>
        private ArrayList onlineOthers(Team team, Contact sender, ArrayList mails)
        {
            ArrayList others = new ArrayList();
            foreach (Contact contact in team.Proxy.getContacts())
            {
                // Mail addresses are compared with exact, case-sensitive string equality, both
                // against the sender and inside mails.Contains.
                if (contact.Online && contact.Mail != sender.Mail && (mails == null || mails.Contains(contact.Mail)))
                {
                    others.Add(contact);
                }
            }
            return others;
        }

        /// <summary>
        /// The command's parameters name quick IDs: a contact's (type 0) or a sub-group's (type 1).
        /// With none, every other online member is meant.
        /// </summary>
        private ArrayList getTargets(Team team, Command cmd)
        {
            // mails stays null only when all three parameters are empty, and then onlineOthers
            // keeps every other online member. If a quick ID is given but matches nothing, mails
            // is an empty list and the result is empty. For example, Parameter1 "x" with no row
            // gives no targets at all.
            ArrayList mails = null;
            foreach (string quickId in new string[] { cmd.Parameter1, cmd.Parameter2, cmd.Parameter3 })
            {
                if (quickId.Length == 0)
                {
                    continue;
                }
                if (mails == null)
                {
                    mails = new ArrayList();
                }
                // Each quick ID is looked up on its own. One ID can give several rows, and all of
                // them are used.
                OleDbDataReader row = team.Query("select idemail,type from quickid where quickid=?", quickId);
                while (row != null && row.Read())
                {
                    // A type of "1" means idemail holds a sub-group id, expanded through
                    // groupmember. Any other type means idemail is itself a mail address.
                    if (row.GetValue(1).ToString().Equals("1"))
                    {
                        OleDbDataReader member = team.Query("select email from groupmember where groupid=?", Utils.toInt(row.GetValue(0).ToString(), -1));
                        while (member != null && member.Read())
                        {
                            mails.Add(member.GetValue(0).ToString());
                        }
                        if (member != null)
                        {
                            // Each reader is closed before the next query or loop. A mail listed
                            // twice does no harm, because onlineOthers walks the contact list
                            // once.
                            member.Close();
                        }
                    }
                    else
                    {
                        mails.Add(row.GetValue(0).ToString());
                    }
                }
                if (row != null)
                {
                    row.Close();
                }
            }
            return onlineOthers(team, cmd.Sender, mails);
        }

        private void doNotify(Team team, Contact sender, string text, ArrayList targets)
        {
            // Text that is empty or only spaces sends the prompt for notice text instead. Nothing
            // is stored or sent.
            if (text.Trim().Length == 0)
            {
                reply(team, sender, Utils.ConstStringType.NOTIFY_INPUT_INFO);
                return;
            }
            // Members get the title, formatted with the sender's name, followed by the text. The
            // database keeps only the text.
            string notice = Utils.getConstStr(Utils.ConstStringType.NOTIFY_RETURN_TITLE, sender.Name) + text;
            foreach (Contact target in targets)
            {
                send(team, target, notice);
            }
            // The notice is stored and the list reloaded even when targets is empty.
            team.Excute("insert into notify(sender,content,sendtime) values(?,?,?)", sender.Mail, text, DateTime.Now);
            TeamMSNApp.reloadNotifies();
            reply(team, sender, Utils.ConstStringType.NOTIFY_SUCESSED_POSITION);
            Utils.Log(sender.Name + " sent a notify to " + targets.Count + " member(s).");
        }

        private bool doChatOption(Team team, Command cmd)
        {
            string answer = cmd.Parameter1.Trim();
            // Only "1" or "2" is accepted. Any other answer repeats the prompt, and the command
            // keeps waiting.
            if (!answer.Equals("1") && !answer.Equals("2"))
            {
                reply(team, cmd.Sender, Utils.ConstStringType.CHAT_OPTION_SELECT);
                return true;
            }
            // "2" lets members other than the opener leave with 'b'. The setting is team-wide and
            // outlasts this chat, so the main window, when there is one, reloads its settings.
            team.setIsAllowUserLeaveOnChat(answer.Equals("2"));
            FrmMain frm = TeamMSNApp.frmMain;
            if (frm != null)
            {
                frm.loadSettings();
            }
            Chat chat = new Chat();
            chat.Opener = cmd.Sender;
            chat.Members.Add(cmd.Sender);
            // Members already in another chat stay there.
            foreach (Contact contact in (ArrayList)cmd.RetObject1)
            {
                Command other = (Command)pending[contact.Mail];
                // Online status is checked again because the targets were collected at the
                // previous input.
                if (contact.Online && (other == null || other.State != Command.CommandState.CHAT))
                {
                    chat.Members.Add(contact);
                }
            }
            string names = "";
            foreach (Contact member in chat.Members)
            {
                // Joins the names with ", ", opener first, e.g. "Ann, Bob".
                names += (names.Length > 0 ? ", " : "") + member.Name;
            }
            foreach (Contact member in chat.Members)
            {
                Command chatCmd = member == cmd.Sender ? cmd : new Command(member, "");
                chatCmd.Type = Command.CommandType.TYPE_CHAT;
                chatCmd.State = Command.CommandState.CHAT;
                chatCmd.RetObject1 = chat;
                pending[member.Mail] = chatCmd;
                send(team, member, "Chat: " + names);
            }
            Utils.Log(cmd.Sender.Name + " opened a chat with " + names + ".");
            return true;
        }

        private bool doChatLine(Team team, Command cmd)
        {
            Chat chat = (Chat)cmd.RetObject1;
            // 'b' is checked after Trim and ToLower. Any other line, even empty, is relayed as
            // typed.
            if (cmd.Parameter1.Trim().ToLower().Equals("b"))
            {
                if (chat.Opener == cmd.Sender)
                {
                    // endChat removes the entries of every member, the opener included, so
                    // returning false leaves nothing behind.
                    endChat(team, chat);
                    Utils.Log(cmd.Sender.Name + " closed the chat.");
                    return false;
                }
                if (team.isAllowUserLeaveOnChat)
                {
                    // Because the sender is not the opener, the chat goes on for the others.
                    leaveChat(team, chat, cmd.Sender);
                    reply(team, cmd.Sender, Utils.ConstStringType.ROOT_TIP);
                    return false;
                }
                send(team, cmd.Sender, "You can leave the chat only when " + chat.Opener.Name + " closes it.");
                Utils.Log(cmd.Sender.Name + " may not leave the chat.");
                // The member stays in the chat and can only keep talking until the opener closes
                // it.
                return true;
            }
            foreach (Contact member in chat.Members)
            {
                if (member != cmd.Sender)
                {
                    // The text goes out untrimmed, prefixed with the sender's name, to every other
                    // member of Chat.Members.
                    send(team, member, cmd.Sender.Name + ": " + cmd.Parameter1);
                }
            }
            Utils.Log(cmd.Sender.Name + " said in the chat: " + cmd.Parameter1);
            return true;
        }

        /// <summary>
        /// A member leaves a chat; when the one who opened it goes offline, the chat ends for all.
        /// </summary>
        private void leaveChat(Team team, Chat chat, Contact contact)
        {
            // The member is removed before endChat, so an opener who went offline is not sent
            // ROOT_TIP.
            chat.Members.Remove(contact);
            Utils.Log(contact.Name + " left the chat.");
            if (chat.Opener == contact)
            {
                endChat(team, chat);
            }
        }

        /// <summary>
        /// Ends a chat for all who are still in it.
        /// </summary>
        private void endChat(Team team, Chat chat)
        {
            foreach (Contact member in chat.Members)
            {
                // Clears the pending entry of each remaining member, then sends them back to the
                // root menu.
                pending.Remove(member.Mail);
                reply(team, member, Utils.ConstStringType.ROOT_TIP);
            }
        }

        /// <summary>
        /// Plain text goes as the team's settings say.
        /// </summary>
        private void doText(Team team, Contact sender, string text)
        {
            // Which of the four outcomes plain text gets depends only on the team setting. Any
            // value not listed counts as an unknown command.
            switch (team.receiveMessageAction)
            {
                case TeamMSNApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE:
                    ArrayList others = onlineOthers(team, sender, null);
                    if (others.Count == 0)
                    {
                        // Nothing is sent or logged as chat when no one else is online.
                        reply(team, sender, Utils.ConstStringType.CHAT_NO_OTHER_ONLINE);
                        return;
                    }
                    foreach (Contact other in others)
                    {
                        send(team, other, sender.Name + ": " + text);
                    }
                    Utils.Log(sender.Name + " said to " + others.Count + " member(s): " + text);
                    break;
                case TeamMSNApp.ReceiveMessageActionType.AS_A_NOTIFY_MESSAGE:
                    // Sends the text as a notice to every other online member. Empty text gets the
                    // same prompt as an empty notify.
                    doNotify(team, sender, text, onlineOthers(team, sender, null));
                    break;
                case TeamMSNApp.ReceiveMessageActionType.AS_A_LEAVE_MESSAGE:
                    addMessage(team, sender, text);
                    break;
                default:
                    reply(team, sender, Utils.ConstStringType.COMMAND_UNKNOW, Utils.ConstStringType.MAIN_MENU);
                    Utils.Log(sender.Name + " sent an unknown order: " + text);
                    break;
            }
        }
        #endregion

        #region 留言板
        private bool isAdmin(Team team, Contact contact)
        {
            return team.adminAccount.Length > 0 && team.adminAccount.ToLower().Equals(contact.Mail.ToLower());
        }

        private void addMessage(Team team, Contact sender, string text)
        {
            // The sender's mail and the untrimmed text are stored with the local time, and the
            // board list is reloaded.
            team.Excute("insert into message(sender,content,sendtime) values(?,?,?)", sender.Mail, text, DateTime.Now);
            TeamMSNApp.reloadMessages();
            reply(team, sender, Utils.ConstStringType.MSG_ADD_SUCEED_INFO);
            Utils.Log(sender.Name + " left a message.");
        }

        /// <summary>
        /// Shows the message at RetInt1, newest first, of the whole board or of those whose text
        /// holds the search word in Data2; RetString keeps the id of the message shown.
        /// </summary>
        private void showMessage(Team team, Command cmd)
        {
            ArrayList rows = new ArrayList();
            // Every matching row is read, and one is picked by index. The search word sits between
            // "%" wildcards, so it matches anywhere in the content, and any % or _ inside it also
            // acts as a LIKE wildcard.
            OleDbDataReader row = team.Query("select id,sender,sendtime,content from message where content like ? order by id desc", "%" + cmd.Data2 + "%");
            while (row != null && row.Read())
            {
                rows.Add(new object[] { row.GetValue(0), row.GetValue(1), row.GetValue(2), row.GetValue(3) });
            }
            if (row != null)
            {
                row.Close();
            }
            string tip = Utils.getConstStr(isAdmin(team, cmd.Sender) ? Utils.ConstStringType.MSG_ROOT_TIP_ADMIN : Utils.ConstStringType.MSG_ROOT_TIP);
            if (rows.Count == 0)
            {
                // An empty RetString keeps 'd' from being offered.
                cmd.RetString = "";
                send(team, cmd.Sender, (cmd.Data2.Length > 0 ? "No message holds \"" + cmd.Data2 + "\"." : "There is no message.") + "\r\n" + tip);
                return;
            }
            // The index is clamped and written back. With 3 rows, RetInt1 5 becomes 2 and -1
            // becomes 0, so 'n' past the oldest message stays on it, and one 'p' from there shows
            // row 1.
            cmd.RetInt1 = Math.Max(0, Math.Min(cmd.RetInt1, rows.Count - 1));
            object[] shown = (object[])rows[cmd.RetInt1];
            cmd.RetString = shown[0].ToString();
            // The position is shown counting from 1, e.g. "2/5  sender  time", with the content on
            // the next line.
            send(team, cmd.Sender, (cmd.RetInt1 + 1) + "/" + rows.Count + "  " + shown[1] + "  " + shown[2] + "\r\n" + shown[3] + "\r\n" + tip);
        }

        private void backToView(Team team, Command cmd)
        {
            // The view is picked from Data2, so adding or deleting during a search goes back to
            // the search view.
            cmd.State = cmd.Data2.Length > 0 ? Command.CommandState.MSG_SEARCH_VIEW : Command.CommandState.MSG_VIEW;
            showMessage(team, cmd);
        }

        private bool doMsgView(Team team, Command cmd)
        {
            switch (cmd.Parameter1.Trim().ToLower())
            {
                case "n":
                    // n and p only move the index, and showMessage clamps it to the rows found.
                    cmd.RetInt1++;
                    break;
                case "p":
                    cmd.RetInt1--;
                    break;
                case "a":
                    cmd.State = Command.CommandState.MSG_NEW;
                    reply(team, cmd.Sender, Utils.ConstStringType.MSG_ADD_INPUT_INFO);
                    return true;
                case "s":
                    cmd.State = Command.CommandState.MSG_SEARCH_INPUT;
                    reply(team, cmd.Sender, Utils.ConstStringType.MSG_SEARCH_INPUT_INFO);
                    return true;
                case "d":
                    // Deletion needs an admin and a shown message. Otherwise the input just shows
                    // the view again.
                    if (isAdmin(team, cmd.Sender) && cmd.RetString.Length > 0)
                    {
                        cmd.State = Command.CommandState.MSG_DEL;
                        reply(team, cmd.Sender, Utils.ConstStringType.MSG_DEL_INPUT_INFO);
                        return true;
                    }
                    break;
                case "b":
                    if (cmd.State == Command.CommandState.MSG_VIEW)
                    {
                        reply(team, cmd.Sender, Utils.ConstStringType.ROOT_TIP);
                        Utils.Log(cmd.Sender.Name + " left the message board.");
                        return false;
                    }
                    // In the search view, 'b' drops the search and goes back to the newest message
                    // of the whole board.
                    cmd.Data2 = "";
                    cmd.RetInt1 = 0;
                    break;
            }
            // Unknown keys, and n or p, land here and show the current view again.
            backToView(team, cmd);
            return true;
        }

        private bool doMsgNew(Team team, Command cmd)
        {
            if (cmd.Parameter1.Trim().Length == 0)
            {
                reply(team, cmd.Sender, Utils.ConstStringType.MSG_ADD_FAILED_INFO);
            }
            else
            {
                addMessage(team, cmd.Sender, cmd.Parameter1);
                // Goes back to the first row of the id-descending order.
                cmd.RetInt1 = 0;
            }
            backToView(team, cmd);
            return true;
        }

        private bool doMsgDel(Team team, Command cmd)
        {
            // Only 'y' deletes the message whose id showMessage kept in RetString. Any other
            // answer cancels.
            if (cmd.Parameter1.Trim().ToLower().Equals("y"))
            {
                team.Excute("delete from message where id=?", Utils.toInt(cmd.RetString, -1));
                TeamMSNApp.reloadMessages();
                reply(team, cmd.Sender, Utils.ConstStringType.MSG_DEL_SUCEED_INFO);
                Utils.Log(cmd.Sender.Name + " deleted a message.");
            }
            else
            {
                reply(team, cmd.Sender, Utils.ConstStringType.MSG_DEL_FAILED_INFO);
            }
            // RetInt1 is not changed, so after a delete the same position shows the next message,
            // clamped at the end.
            backToView(team, cmd);
            return true;
        }

        private bool doMsgSearch(Team team, Command cmd)
        {
            // An empty search word leaves Data2 empty, and backToView then shows the whole board
            // in MSG_VIEW.
            cmd.Data2 = cmd.Parameter1.Trim();
            cmd.RetInt1 = 0;
            backToView(team, cmd);
            Utils.Log(cmd.Sender.Name + " searched the message board for \"" + cmd.Data2 + "\".");
            return true;
        }
        #endregion

        #region 发送
        private void send(Team team, Contact contact, string text)
        {
            team.Proxy.SendMessage(contact, text);
        }

        /// <summary>
        /// Sends the strings of Utils.getConstStr, one under the other, as one message.
        /// </summary>
        private void reply(Team team, Contact contact, params Utils.ConstStringType[] types)
        {
            string text = "";
            foreach (Utils.ConstStringType type in types)
            {
                // Each string loses its trailing whitespace, and the strings are joined with
                // "\r\n". For example, "A\r\n" and "B" become "A\r\nB".
                text += (text.Length > 0 ? "\r\n" : "") + Utils.getConstStr(type).TrimEnd();
            }
            send(team, contact, text);
        }
        #endregion
    }
}
