/*
 * Static helpers shared by the rest of the program: OLE DB queries and commands, input cleanup and
 * parsing, user-facing message text, logging, registry settings under the local machine hive,
 * string encryption, and random draws. Query, getQueryStr and isExist all build their command
 * through newCommand, so every positional value list is bound the same way. getConstStr maps a
 * ConstStringType member to fixed text, and its overloads fill placeholders in that text. The
 * registry helpers open and close their own keys on each call, except getConfigValues, which hands
 * an open key to the caller. Encrypt and Decrypt share one key constant, so text only round-trips
 * through the pair.
 */
using System;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace TeamMSN.v3.Standand
{
    public class Utils
    {
        /// <summary>
        /// Explicit values keep most members numbered in one run (COMMAND_UNKNOW 0 to DOC_ROOT_TIP
        /// 34 and on), while three members sit exactly 100 above a sibling: MAIN_MENU 102 beside
        /// HELP_MENU 2, MSG_ROOT_TIP_ADMIN 132 beside MSG_ROOT_TIP 32, and DOC_ROOT_TIP_ADMIN 134
        /// beside DOC_ROOT_TIP 34. Renumbering any member shifts every implicit value after it.
        /// </summary>
        public enum ConstStringType
        {
            COMMAND_UNKNOW,
            HELP_TITLE,
            HELP_MENU,
            MAIN_MENU = 102,
            HELP_LIST = 3,
            HELP_CHAT,
            HELP_NOFITY,
            HELP_MSG_MENU,
            HELP_MSG_VIEW,
            HELP_MSG_NEW,
            HELP_MSG_DEL,
            HELP_DOC_MENU,
            HELP_DOC_VIEW,
            HELP_DOC_NEW,
            HELP_DOC_DEL,
            HELP_RETURN_FIX,
            CHAT_OPTION_SELECT,
            CONTACT_JOINED_WELCOME_MSG,
            NOTIFY_RETURN_TITLE,
            ROOT_POSITION,
            ROOT_TIP,
            HELP_ROOT_POSITION,
            HELP_ROOT_TIP,
            ROOT_RETURN_POSITION,
            HELP_ITEM_POSITION,
            HELP_ITEM_TIP,
            LIST_ROOT_POSITION,
            LIST_ROOT_TIP,
            CHAT_ROOT_POSITION,
            CHAT_ROOT_TIP,
            NOTIFY_SUCESSED_POSITION,
            NOTIFY_SUCESSED_TIP,
            MSG_ROOT_POSITION,
            MSG_ROOT_TIP,
            MSG_ROOT_TIP_ADMIN = 132,
            DOC_ROOT_POSITION = 33,
            DOC_ROOT_TIP,
            DOC_ROOT_TIP_ADMIN = 134,
            NOTIFY_INPUT_POSITION = 35,
            NOTIFY_INPUT_TIP,
            NOTIFY_INPUT_INFO,
            MSG_ADD_INPUT_INFO,
            MSG_ADD_SUCEED_INFO,
            MSG_DEL_INPUT_INFO,
            MSG_DEL_SUCEED_INFO,
            MSG_ADD_FAILED_INFO,
            MSG_DEL_FAILED_INFO,
            DOC_ADD_FILE_TOO_LARGE,
            DOC_ADD_INPUT_TITLE,
            DOC_ADD_INPUT_CONTENT,
            DOC_ADD_INPUT_KEYWORD,
            DOC_ADD_INPUT_TYPE,
            DOC_ADD_SUCCESS,
            DOC_ADD_FAILED,
            DOC_DEL_FAILED,
            DOC_DEL_SUCCESS,
            DOC_DEL_INPUTE,
            DOC_ADD_FILE,
            DOC_VIEW_FAILED,
            DOC_VIEW_SUCCESS,
            DOC_VIEW_INPUTE,
            DOC_DEL_NOT_EXIST_RE_INPUT,
            DOC_VIEW_NOT_EXIST_RE_INPUT,
            CHAT_NO_OTHER_ONLINE,
            MSG_SEARCH_INPUT_INFO
        }

        /// <summary>
        /// Its ASCII bytes are used as both the DES key and the IV in Encrypt and Decrypt. DES
        /// accepts only an 8-byte key, so the string must stay exactly 8 ASCII characters or the
        /// Key setter throws. Changing it makes earlier ciphertext undecryptable.
        /// </summary>
        private const string CRYPT_KEY = "CHANGEME";

        /// <summary>
        /// One shared generator for randomNum and randomGo, so calls made close together draw from
        /// one sequence instead of reseeding from the clock each time.
        /// </summary>
        private static System.Random random = new System.Random();

        public static void debug(String str)
        {
        }

        /// <summary>
        /// The timestamp uses DateTime.ToString with the current culture, so the prefix format
        /// follows the machine's regional settings.
        /// </summary>
        public static void Log(String str)
        {
            TeamMSNApp.log(DateTime.Now.ToString() + " " + str);
        }

        /// <summary>
        /// Shows a modal box over owner, titled with Application.ProductName, with a single OK
        /// button and the information icon.
        /// </summary>
        public static void MsgBox(System.Windows.Forms.IWin32Window owner, String str)
        {

            System.Windows.Forms.MessageBox.Show(owner,
                          str,
                           System.Windows.Forms.Application.ProductName,
                           System.Windows.Forms.MessageBoxButtons.OK,
                          System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// Holds an EventLog only for the span of one error call and is reset to null afterwards.
        /// </summary>
        private static System.Diagnostics.EventLog sysLog = null;
        /// <summary>
        /// Writes a Warning entry under the fixed source only while TeamMSNApp.isRelease is false;
        /// otherwise the message is dropped. Each call creates, writes and closes its own EventLog.
        /// </summary>
        public static void error(String str)
        {
            if (!TeamMSNApp.isRelease)
            {
                sysLog = new System.Diagnostics.EventLog();
                sysLog.Source = "TeamMSN3Standand";
                sysLog.WriteEntry(str, System.Diagnostics.EventLogEntryType.Warning);
                sysLog.Close();
                sysLog = null;
            }
        }

        /// <summary>
        /// Returns an open reader on success, or null when building or running the command throws,
        /// because any exception is caught here. The caller must Close a non-null reader, as
        /// getQueryStr and isExist do, before the connection can run another reader.
        /// </summary>
        public static System.Data.OleDb.OleDbDataReader Query(String SQL, System.Data.OleDb.OleDbConnection theCon, params object[] values)
        {
            try
            {
                OleDbCommand cmd = newCommand(SQL, theCon, values);
                return cmd.ExecuteReader();

            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Unlike Query, this lets exceptions from ExecuteNonQuery reach the caller. The using
        /// block disposes the command once it has run.
        /// </summary>
        public static void Excute(String SQL, System.Data.OleDb.OleDbConnection theCon, params object[] values)
        {
            using (OleDbCommand cmd = newCommand(SQL, theCon, values))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A command whose ? placeholders take the values in order.
        /// </summary>
        private static OleDbCommand newCommand(String SQL, System.Data.OleDb.OleDbConnection theCon, object[] values)
        {
            OleDbCommand cmd = new OleDbCommand(SQL, theCon);
            foreach (object value in values)
            {
                cmd.Parameters.AddWithValue("?", value);
            }
            return cmd;
        }

        /// <summary>
        /// Gives the first column of the first row as text. It returns "" when Query returns null
        /// or no row comes back. A DBNull value also becomes "", because DBNull.ToString returns an
        /// empty string.
        /// </summary>
        public static String getQueryStr(String SQL, System.Data.OleDb.OleDbConnection theCon, params object[] values)
        {
            String strReturn = "";
            OleDbDataReader dataReader = Query(SQL, theCon, values);

            if (dataReader != null)
            {
                if (dataReader.Read())
                {
                    strReturn = dataReader.GetValue(0).ToString();
                }
                dataReader.Close();
            }

            return strReturn;
        }

        /// <summary>
        /// True as soon as one row exists; only the first Read is tried. A query error also gives
        /// false, because Query returns null, so "no row" and "failed" look the same here.
        /// </summary>
        public static bool isExist(String SQL, System.Data.OleDb.OleDbConnection theCon, params object[] values)
        {
            OleDbDataReader dataReader = Query(SQL, theCon, values);

            if (dataReader != null)
            {
                if (dataReader.Read())
                {
                    dataReader.Close();
                    return true;
                }
                dataReader.Close();
            }

            return false;
        }

        /// <summary>
        /// Drops NUL characters and doubles each single quote for use inside a quoted SQL literal:
        /// O'Neil becomes O''Neil. Null becomes "".
        /// </summary>
        public static String EncodeSQL(String str)
        {
            if (str == null)
            {
                return "";
            }
            return str.Replace("\0", "").Replace("\'", "\'\'");
        }

        /// <summary>
        /// Only strips NUL characters; quotes are left as they are. Null becomes "".
        /// </summary>
        public static String EncodeCN(String str)
        {
            if (str == null)
            {
                return "";
            }
            return str.Replace("\0", "");
        }

        /// <summary>
        /// Leading and trailing white space is trimmed before parsing. Any failure returns def:
        /// null input (from Trim), "4.2" (format), and "3000000000" (overflow). For example, " 42 "
        /// gives 42.
        /// </summary>
        public static int toInt(String str, int def)
        {
            try
            {
                return Int32.Parse(str.Trim());
            }
            catch (Exception e)
            {
                return def;
            }
        }

        /// <summary>
        /// Parsing follows the current culture. Null input throws from Trim and so returns def, as
        /// does text that is not a date.
        /// </summary>
        public static DateTime toDate(String str, DateTime def)
        {
            try
            {
                return Convert.ToDateTime(str.Trim());
            }
            catch (Exception e)
            {
                return def;
            }
        }

        /// <summary>
        /// Replaces every "[%ValueKey1%]" in the text. NOTIFY_RETURN_TITLE with "X" gives "X notify
        /// in the Bulletin Board\r\n". A null keyValue1 removes the placeholder, because
        /// String.Replace treats a null new value as empty.
        /// </summary>
        public static String getConstStr(ConstStringType configStrType, String keyValue1)
        {
            return getConstStr(configStrType).Replace("[%ValueKey1%]", keyValue1);
        }

        /// <summary>
        /// The same as the one-value overload, then replaces "[%ValueKey2%]" with keyValue2. Text
        /// with no placeholders comes back unchanged.
        /// </summary>
        public static String getConstStr(ConstStringType configStrType, String keyValue1, String keyValue2)
        {
            return getConstStr(configStrType).Replace("[%ValueKey1%]", keyValue1).Replace("[%ValueKey2%]", keyValue2);
        }

        /// <summary>
        /// Members with no case here, such as ROOT_POSITION, HELP_ITEM_POSITION or LIST_ROOT_TIP,
        /// fall through the switch and return "". Some cases return text in English and others text
        /// in Chinese, and several cases return the same text.
        /// </summary>
        public static String getConstStr(ConstStringType configStrType)
        {
            String str = "";
            switch (configStrType)
            {
                case ConstStringType.COMMAND_UNKNOW:
                    str = "The order can't be read.";
                    break;
                case ConstStringType.HELP_TITLE:
                    str = "MSN团队辅助沟通软件帮助系统\r\n";
                    break;
                case ConstStringType.MAIN_MENU:
                    str += "Key in the orders below, you can:\r\n";
                    str += "\t MSG\t: to the Message Board, save or read messages. \r\n";
                    str += "\t NOTIFY : to the Bulletin Board, send messages to all team members.\r\n";
                    str += "\t CHAT\t: to the Chat Room, talk with all team members.\r\n";
                    str += "\t LIST\t: to the Guest Book, see the member list online.\r\n";
                    str += "\t HELP\t: search all the services TeamMSN offers.";
                    break;
                case ConstStringType.HELP_MENU:
                    str += "1.[Guest Book]: key in the order LIST to the Guest Book, search the member list, find their basic information, get know how to contact them and if they're online at present etc.\r\n";
                    str += "2.[Chat Room]: key in the order CHAT to the Chat Room, talk with all team members.\r\n";
                    str += "3.[Bulletin Board]: key in the order NOTIFY to the Bulletin Board, send group messages to all team members instantly.\r\n";
                    str += "4.[Message Board]: key in the order MSG to the Message Board, write or read team member messages.\r\n";
                    break;
                case ConstStringType.HELP_CHAT:
                    str += "Function: you can chat with all team members here.\r\n";
                    str += "Order: CHAT or C\r\n";
                    str += "Example: key in CHAT or C, push Enter, to chat with all team members.\r\n";
                    break;
                case ConstStringType.HELP_LIST:
                    str += "Function: tell you the basic information of team members, how to contact and if they are online.\r\n";
                    str += "Order: LIST or L\r\n";
                    str += "Example: key in LIST or L, push Enter, you can read the basic information of all team members, and find if they're online now.\r\n";
                    break;
                case ConstStringType.HELP_NOFITY:
                    str += "Function: you can send instant messages to all team members here.\r\n";
                    str += "Order: NOTIFY or N\r\n";
                    str += "Example: key in NOTIFY or N, push Enter, to send instant messages to all team members.\r\n"; ;
                    break;

                case ConstStringType.HELP_MSG_MENU:
                    str += "Function: read, add, search and delete messages sent by team members.\r\n";
                    str += "Order: MSG or M\r\n";
                    str += "Example: key in MSG or M, push Enter, to the Message Board and you can read, add, search and delete messages sent by team members.\r\n";
                    break;
                case ConstStringType.HELP_MSG_VIEW:
                    str += "说    明：查看团成员的留言\r\n";
                    str += "指令格式：[指令名称]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;
                case ConstStringType.HELP_MSG_NEW:
                    str += "说    明：向团队成员群发即时通知信息\r\n";
                    str += "指令格式：[指令名称 信息内容]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;
                case ConstStringType.HELP_MSG_DEL:
                    str += "说    明：向团队成员群发即时通知信息\r\n";
                    str += "指令格式：[指令名称 信息内容]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;

                case ConstStringType.HELP_DOC_MENU:
                    str += "Function: read, search, upload, download and delete public files in the folder.\r\n";
                    str += "Order: DOC or D\r\n";
                    str += "Example: key in DOC or D, push Enter, to the Folder and you can read, search, upload, download and delete public files in the folder.\r\n";
                    break;
                case ConstStringType.HELP_DOC_VIEW:
                    str += "说    明：向团队成员群发即时通知信息\r\n";
                    str += "指令格式：[指令名称 信息内容]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;
                case ConstStringType.HELP_DOC_NEW:
                    str += "说    明：向团队成员群发即时通知信息\r\n";
                    str += "指令格式：[指令名称 信息内容]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;
                case ConstStringType.HELP_DOC_DEL:
                    str += "说    明：向团队成员群发即时通知信息\r\n";
                    str += "指令格式：[指令名称 信息内容]\r\n";
                    str += "指令名称：notify,c\r\n";
                    str += "例    如：notify 请大家开始试用MSN团队辅助沟通软件!\r\n";
                    str += "          c 请大家开始试用MSN团队辅助沟通软件!";
                    break;
                case ConstStringType.CHAT_OPTION_SELECT:
                    str += " Please choose if:\r\n";
                    str += " 1. The online member can't exit the Chat Room until I leave.\r\n";
                    str += " 2. The online member can exit the Chat Room at any time.";
                    break;
                case ConstStringType.CONTACT_JOINED_WELCOME_MSG:
                    str += "        。▍ ★∴\r\n";
                    str += "　　　．．．．▍▍.．    █▍ ☆ ★∵ ..../\r\n";
                    str += "      ◥ 祝你   █ 永远 ██  快乐  ██◤\r\n";
                    str += "        ◥███████████████◤\r\n";
                    str += "          ◥█████████████◤\r\n\r\n";
                    str += " 你好，我是团队沟通辅助机器人！您可以通过我与团队成员进行方便的沟通！\r\n";
                    break;
                // The only case here whose text holds a placeholder, so it is the one meant for
                // the one-value overload.
                case ConstStringType.NOTIFY_RETURN_TITLE:
                    str += "[%ValueKey1%] notify in the Bulletin Board\r\n";
                    break;
                case ConstStringType.ROOT_TIP:
                    str += "Order Notes: MSG, CHAT, NOTIFY, LIST, HELP";
                    break;
                case ConstStringType.HELP_ROOT_POSITION:
                    str += "The following are the functions of TeamMSN:";
                    break;
                case ConstStringType.HELP_ROOT_TIP:
                    str += "[Note]: key in the number of the functions in <> to read the detailed help content. Key in the order b, exit help.";
                    break;
                case ConstStringType.ROOT_RETURN_POSITION:
                    str += "TeamMSN is an instant communication robot based on MSN. Its functions involve message board, group message send, group chat online, file sharing etc. Meanwhile, it has to be set up in your computer.\r\n";
                    break;
                case ConstStringType.HELP_ITEM_TIP:
                    str += "Notes: key in B, push Enter, to exit help.";
                    break;
                case ConstStringType.NOTIFY_SUCESSED_POSITION:
                    str += " The message has been sent successfully.";
                    break;
                case ConstStringType.NOTIFY_INPUT_INFO:
                    str += "  Key in the message content after the order NOTIFY,  push Enter, then your message will be sent to all team members. ";
                    break;
                case ConstStringType.MSG_ROOT_TIP_ADMIN:
                    str += "Notes: N: next; P: previous; S: search; A: add; D: delete present message; B: exit the Message Board.";
                    break;
                case ConstStringType.MSG_ROOT_TIP:
                    str += "Notes: N: next; P: previous; S: search; A: add; B: exit the Message Board.";
                    break;
                case ConstStringType.DOC_ROOT_TIP_ADMIN:
                    str += "Notes: N: next; P: previous; S: search; DOWN: download files; A: add files; D: delete present files; B: exit the Folder.";
                    break;
                case ConstStringType.DOC_ROOT_TIP:
                    str += "Notes: N: next; P: previous; S: search; DOWN: download files; A: add files; B: exit the Folder.";
                    break;
                case ConstStringType.MSG_ADD_INPUT_INFO:
                    str += "If you want to add new message, please key in the content below:";
                    break;
                case ConstStringType.MSG_DEL_INPUT_INFO:
                    str += "Delete present message?  Y to delete, N to cancel";
                    break;
                case ConstStringType.MSG_ADD_SUCEED_INFO:
                    str += "The message has been saved in the Message Board.";
                    break;
                case ConstStringType.MSG_DEL_SUCEED_INFO:
                    str += "The message has been deleted. Please go on with the next step.";
                    break;
                case ConstStringType.MSG_ADD_FAILED_INFO:
                    str += "Adding message failed, back to the search.";
                    break;
                case ConstStringType.MSG_DEL_FAILED_INFO:
                    str += "The delete has been canceled. Please go on with the next step.";
                    break;
                case ConstStringType.DOC_ADD_FAILED:
                    str += "Adding file failed, back to the search.";
                    break;
                case ConstStringType.DOC_ADD_FILE_TOO_LARGE:
                    str += "The file is out of limitation, please add again. ";
                    break;
                case ConstStringType.DOC_ADD_INPUT_CONTENT:
                    str += "请输入文档说明：";
                    break;
                case ConstStringType.DOC_ADD_INPUT_KEYWORD:
                    str += "请输入搜索关健字：";
                    break;
                case ConstStringType.DOC_ADD_INPUT_TITLE:
                    str += "Please input the title of the file:";
                    break;
                case ConstStringType.DOC_ADD_INPUT_TYPE:
                    str += "请输入类别：";
                    break;
                case ConstStringType.DOC_ADD_FILE:
                    str += "Please upload the file you want.";
                    break;
                case ConstStringType.DOC_DEL_FAILED:
                    str += "Deleting file failed, back to the search.";
                    break;
                case ConstStringType.DOC_DEL_INPUTE:
                    str += "Please input the number of the file you'll delete.";
                    break;
                case ConstStringType.DOC_DEL_SUCCESS:
                    str += "The file has been deleted, back the search.";
                    break;
                case ConstStringType.DOC_VIEW_FAILED:
                    str += "The file doesn't exist, please back to the search.";
                    break;
                case ConstStringType.DOC_VIEW_INPUTE:
                    str += "Please input the number of the file you'll delete.";
                    break;
                case ConstStringType.DOC_VIEW_SUCCESS:
                    str += "The search has been finished.";
                    break;
                case ConstStringType.DOC_DEL_NOT_EXIST_RE_INPUT:
                    str += "输入的文档编号不在本页，请重新输入正确的编号：";
                    break;
                case ConstStringType.DOC_VIEW_NOT_EXIST_RE_INPUT:
                    str += "输入的文档编号不在本页，请重新输入正确的编号：";
                    break;
                case ConstStringType.CHAT_NO_OTHER_ONLINE:
                    str += "There is no other member online at present.";
                    break;
                case ConstStringType.DOC_ADD_SUCCESS:
                    str += "The file has been uploaded successfully. Please go on with the next step.";
                    break;
                case ConstStringType.MSG_SEARCH_INPUT_INFO:
                    str += "Please key in the word to search the messages for:";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Returns a value from 0 to maxValue - 1. For example, randomNum(3) gives 0, 1 or 2.
        /// maxValue 0 gives 0, and a negative maxValue makes Random.Next throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int randomNum(int maxValue)
        {
            return Utils.random.Next(maxValue);
        }

        /// <summary>
        /// Only FormatException is caught. A null argument raises ArgumentNullException from
        /// DateTime.Parse, which reaches the caller. Parsing follows the current culture, as in
        /// toDate.
        /// </summary>
        public static bool IsDate(string strDate)
        {
            bool bReturn = true;
            try
            {
                DateTime.Parse(strDate);
            }
            catch (FormatException e)
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Opens the subkey for writing and returns it open, so the caller owns it and must Close
        /// it. It returns null both when the key does not exist (OpenSubKey's own result) and when
        /// opening throws, for example when access is denied.
        /// </summary>
        public static RegistryKey getConfigValues(String path)
        {

            try
            {
                return Registry.LocalMachine.OpenSubKey(path, true);
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the key read-only just to test for it, then closes it in finally. Any exception
        /// while opening leaves the result false.
        /// </summary>
        public static bool isRegExist(String path)
        {
            bool bRe = false;
            RegistryKey regConfig = null;
            try
            {
                // OpenSubKey returns null for a missing key rather than throwing, so this null
                // check is what decides the result.
                regConfig = Registry.LocalMachine.OpenSubKey(path);
                if (regConfig != null)
                {
                    bRe = true;
                }

            }
            catch (Exception e)
            {
            }
            finally
            {
                try
                {
                    // When the key was not found, regConfig is still null here, and the exception
                    // this raises is absorbed by the empty catch.
                    regConfig.Close();
                }
                catch (Exception e)
                {
                }
            }

            return bRe;
        }

        /// <summary>
        /// CreateSubKey opens the key if it already exists, so repeat calls are harmless. Any
        /// failure, such as lacking rights on the local machine hive, is silently ignored.
        /// </summary>
        public static void createSubReg(String path)
        {
            RegistryKey regConfig = null;
            try
            {
                regConfig = Registry.LocalMachine.CreateSubKey(path);
            }
            catch (Exception e)
            {
            }
            finally
            {
                try
                {
                    regConfig.Close();
                }
                catch (Exception e)
                {
                }
            }

        }

        /// <summary>
        /// Writes itemValue as a string value, replacing any existing value of that name. The key
        /// must already exist, for example from createSubReg. OpenSubKey runs outside the try, so a
        /// security exception from opening reaches the caller.
        /// </summary>
        public static void saveSignConfigValue(String path, String itemName, String itemValue)
        {
            RegistryKey regConfig = Registry.LocalMachine.OpenSubKey(path, true);

            try
            {
                // When the key is missing, regConfig is null and this call throws. That exception
                // is caught below and passed to error instead of being thrown.
                regConfig.SetValue(itemName, itemValue);
            }
            catch (Exception e)
            {
                error(e.ToString());
            }
            finally
            {
                if (regConfig != null)
                {
                    regConfig.Close();
                }
            }
        }

        /// <summary>
        /// Removes one named value from an existing key and reports failures through error. Opening
        /// happens outside the try, as in saveSignConfigValue.
        /// </summary>
        public static void deleteSignConfigValue(String path, String itemName)
        {
            RegistryKey regConfig = Registry.LocalMachine.OpenSubKey(path, true);

            try
            {
                // Deleting a value that does not exist throws ArgumentException, which the catch
                // routes to error.
                regConfig.DeleteValue(itemName);
            }
            catch (Exception e)
            {
                error(e.ToString());
            }
            finally
            {
                if (regConfig != null)
                {
                    regConfig.Close();
                }
            }
        }

        /// <summary>
        /// Encrypts with DES in its default CBC mode and PKCS7 padding, then Base64-encodes the
        /// result. Padding always adds at least one byte, up to a whole block: 5 input bytes become
        /// one 8-byte block (12 Base64 characters), and 8 input bytes become 16 (24 characters).
        /// Null input throws, because there is no catch here.
        /// </summary>
        public static string Encrypt(string pToEncrypt)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Text is turned into bytes with Encoding.Default, the machine's ANSI code page on
            // .NET Framework. Decrypt uses the same encoding, so a round trip keeps characters
            // only when both sides share that code page.
            byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(pToEncrypt);
            des.Key = ASCIIEncoding.ASCII.GetBytes(CRYPT_KEY);
            des.IV = ASCIIEncoding.ASCII.GetBytes(CRYPT_KEY);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the padded last block. Without it, ms would be missing the
            // final block and Decrypt would fail.
            cs.FlushFinalBlock();
            byte[] b = ms.ToArray();
            return Convert.ToBase64String(b, 0, b.Length);
        }

        /// <summary>
        /// Reverses Encrypt: Base64 decode, DES decrypt with the same key and IV, then
        /// Encoding.Default to text. Bad Base64, wrong padding or a changed key all land in the
        /// catch, which reports through error and returns "".
        /// </summary>
        public static string Decrypt(string pToDecrypt)
        {
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
                des.Key = ASCIIEncoding.ASCII.GetBytes(CRYPT_KEY);
                des.IV = ASCIIEncoding.ASCII.GetBytes(CRYPT_KEY);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                byte[] b = ms.ToArray();
                return System.Text.Encoding.Default.GetString(b);
            }
            catch (Exception e)
            {
                error(e.ToString());
            }
            return "";
        }

        /// <summary>
        /// True when a draw from 0 to range - 1 equals key. With range 10 and key 3, that is true
        /// about one call in ten. A key outside that span never matches, and a range of 0 or less
        /// makes Random.Next throw.
        /// </summary>
        public static bool randomGo(int range, int key)
        {
            return Utils.random.Next(0, range) == key;
        }


    }
}
