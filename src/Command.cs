/*
 * Parses one chat command line into a command word, up to three dash-prefixed parameters and a
 * trailing free-text data part, then maps the word to a CommandType. The constructor runs
 * parseWord and then parseCommand, because the type is read from the CommandText that the parser
 * fills. getCommand either builds a new Command or continues a pending one passed back as
 * clientData, in which case the raw input goes into Parameter1 unparsed. State always starts at
 * COMMAND_READY, and the Ret fields carry results back to the caller.
 */
using System;
using DotMSN;
namespace TeamMSN.v3.Standand
{
	/// <summary>
	/// 命令客户端
	/// </summary>
	public class Command {
		/// <summary>
		/// 命令执行状态 
		/// </summary>
		public enum CommandState : int {
			/// <summary>
			/// Values are grouped by area in blocks of a hundred: 1xx help screens, 2xx notify, 3xx
			/// chat, 4xx messages, 5xx documents.
			/// </summary>
			COMMAND_READY = 0,
			// Help Menu
			HELP_ROOT_MENU = 101,
			HELP_CHAT = 102,
			HELP_LIST = 103,
			HELP_NOTIFY = 104,
			HELP_MSG_MENU = 105,
			HELP_MSG_VIEW = 106,
			HELP_MSG_NEW = 107,
			HELP_MSG_DEL = 108,
			HELP_DOC_MENU = 109,
			HELP_DOC_VIEW = 110,
			HELP_DOC_NEW = 111,
			HELP_DOC_DEL = 112,
			// Notify
			NOTIFY = 201,
			// Message
			CHAT = 301,
			CHAT_OPTION_ONLINE = 302,
			MSG_VIEW = 401,
			MSG_NEW = 402,
			MSG_DEL = 403,
			MSG_SEARCH_INPUT = 404,
			MSG_SEARCH_VIEW = 405,
			// Document Manager
			DOC_VIEW = 501,
			DOC_DEL = 502,
			DOC_DOWN = 503,
			DOC_NEW_1_FILE_UPLOAD = 504,
			DOC_NEW_2_TITLE = 505,
			DOC_NEW_3_CONTENT = 506,
			DOC_NEW_4_KEYWORD = 507,
			DOC_NEW_5_TYPE = 508,
			DOC_SEARCH_INPUT = 509,
			DOC_SEARCH_VIEW = 510
		};
		/// <summary>
		/// 命令类型
		/// </summary>
		public enum CommandType : int {
			TYPE_HELP = 1,
			TYPE_LIST = 2,
			TYPE_CHAT = 3,
			TYPE_MSG = 4,
			TYPE_NOTIFY = 5,
			TYPE_DOC = 6,
			TYPE_TEXT_DATE = 100,
			TYPE_FILE_DATE = 101,
			TYPE_ERROR = -1000
		};
		/// <summary>
		/// States of the parseWord character scanner: reading the command word, between tokens,
		/// inside a dash parameter, or collecting the rest as data.
		/// </summary>
		private const int STATE_COMMAND = 0;
		private const int STATE_PARAORDATA = 1;
		private const int STATE_PARA = 2;
		private const int STATE_DATA = 3;
		public	string			CommandText;
		public	CommandState	State;
		public	CommandType		Type;
		
		public	Contact			Sender;
		public	string			Data1;
		public	string			Data2;
		public	string			Parameter1;
		public	string			Parameter2;
		public	string			Parameter3;

		/// <summary>
		/// Result slots; only RetString is initialised to an empty string, while the other two keep
		/// their defaults of 0 and null.
		/// </summary>
		public	string			RetString;
		public	int				RetInt1;
		public	object			RetObject1;

		/// <summary>
		/// Next parameter slot for setParameter, from 1 to 3; it counts past 3 but further values
		/// are dropped.
		/// </summary>
		private	int				paraIndex = 1;
		/// <summary>
		/// 创建命令
		/// </summary>
		/// <param name="tSender">发送者</param>
		/// <param name="cmdStr">命令字符串</param>
		public Command(Contact tSender, string cmdStr) {
			
			Sender = tSender;
			CommandText = "";
			Parameter1 = "";
			Parameter2 = "";
			Parameter3 = "";
			RetString = "";
			Data1 = "";
			Data2 = "";
			
			// A null cmdStr throws here at ToCharArray, and the empty-string defaults set above
			// keep unset parts from reading as null.
			parseWord(cmdStr);
			parseCommand();

			State = CommandState.COMMAND_READY;
		}
		/// <summary>
		/// 创建命令
		/// </summary>
		/// <param name="clientData">数据</param>
		/// <param name="tSender">发送者</param>
		/// <param name="cmdStr">命令字符串</param>
		public static Command getCommand(object clientData, Contact tSender, string cmdStr) {
			Command cmd;
			if (clientData == null) {
				cmd = new Command(tSender, cmdStr);				
			} else {
				// A non-null clientData must be a Command or the cast throws; the reused command
				// keeps its parsed word and type.
				cmd = (Command)clientData;
				cmd.Parameter1 = cmdStr;
			}
			// A null sender keeps the existing Sender on a reused command.
			if (tSender != null) {
				cmd.Sender = tSender;
			}
			return cmd;
		}

		/// <summary>
		/// 解析命令语法
		/// </summary>
		/// <param name="cmdStr">命令字符串</param>
		private void parseWord(string cmdStr) {

			int state = STATE_COMMAND;
			char c = ' ';
			int i = 0;
			char[] chs = cmdStr.ToCharArray();
			string str = "";
			while (i < chs.Length) {
				c = chs[i];
				switch (state) {
					case STATE_COMMAND:
						// Leading spaces are skipped because str is still empty, so "  help" still
						// yields "help".
						if (c == ' ') {
							if (!str.Equals("")) {
								CommandText = str;
								str = "";
								state = STATE_PARAORDATA;
							}
						} else if (c == '-') {
							CommandText = str;	
							str = "";
							state =STATE_PARA;
						} else {
							str += c;
						}
						i++;
						break;
					case STATE_PARAORDATA:
						if (c == '-') {
							state = STATE_PARA;
							i++;
						} else if (c == ' ') {
							i++;
						} else {
							// The first non-space, non-dash character switches to data mode
							// without advancing i, so it becomes the first character of Data1.
							state = STATE_DATA;
						}
						break;
					case STATE_PARA:
						if (c == ' ') {
							if (!str.Equals("")) {
								setParameter(str);
								str = "";
								state =STATE_PARAORDATA;
							}
							i++;
						} else if (c == '-') {
							setParameter(str);
							str = "";
							i++;
						} else {
							str += c;
							i++;
						}
						break;
					case STATE_DATA:
						// Data takes every remaining character, spaces included, so "m -a hello
						// world" gives Parameter1 "a" and Data1 "hello world".
						str += c;
						i++;
						break;
				}
			}
			// Flushes the token still open at end of input; ending between tokens adds nothing.
			switch (state) {
				case STATE_COMMAND:
					CommandText = str; break;
				case STATE_PARA:
					setParameter(str); break;
				case STATE_DATA:
					Data1 = str; break;
			}
		}
		/// <summary>
		/// 设置命令参数
		/// </summary>
		/// <param name="str">命令参数值</param>
		private void setParameter(string str) {
			// Empty tokens, for example from "--", are ignored and do not use up a slot.
			if (str.Equals("")) {
				return;
			}
			switch (paraIndex) {
				case 1: Parameter1 = str; break;
				case 2: Parameter2 = str; break;
				case 3: Parameter3 = str; break;
			}
			paraIndex++;
		}
		/// <summary>
		/// 解析命令类型
		/// </summary>
		private void parseCommand() {
			// Matching is case-insensitive and ignores surrounding spaces, so "M" gives TYPE_MSG,
			// and any unmatched word, including an empty one, gives TYPE_TEXT_DATE.
			switch (CommandText.ToLower().Trim()) {
				case "?":
				case "help": {
					Type = CommandType.TYPE_HELP;
				} break;
				case "l":
				case "list": {
					Type = CommandType.TYPE_LIST;
				} break;
				case "c":
				case "chat": {
					Type = CommandType.TYPE_CHAT;
				} break;
				case "n":
				case "notify": {
					Type = CommandType.TYPE_NOTIFY;
				} break;
				case "m":
				case "msg":
				case "message": {
					Type = CommandType.TYPE_MSG;
				} break;
				default: {
					Type = CommandType.TYPE_TEXT_DATE;
				} break;
			}
		}
		/// <summary>
		/// 检查命令参数
		/// </summary>
		private void checkCommand() {
		}
	}
}
