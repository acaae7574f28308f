/*
 * Holds the process-wide state of a tray-resident MSN team client and drives its startup, status
 * display, licence check and registry settings. Main resolves paths, loads settings through init,
 * builds the server and both forms, runs checkRegCode, and then enters a message loop that only
 * exitApp ends. The three switch methods set the shared state field, and doSwitch starts a worker
 * thread that pushes that state to the forms. During connecting, the worker keeps animating until
 * the state changes. Settings are read and written as strings under BaseRegDir, and boolean
 * settings are stored as "true" or "false".
 */
using System;
using System.Windows.Forms;
using DotMSN ;
using System.Security.Cryptography ;
using System.Text;
using System.IO ;

using System.Data.OleDb;
using System.Threading ;

using Microsoft.Win32;
using System.Reflection ;

namespace TeamMSN.v3.Standand {
    public class TeamMSNApp {

        #region 状态、类型等
        /// <summary>
        /// Defaults apply until init overrides them from the registry. isRelease changes only when
        /// the Mode value is exactly "Debug".
        /// </summary>
        public static bool isAutoRun = false;
        public static bool isShowMainWindow = false;
        public static bool isRemeberAccount = false;
        public static bool isRelease = true;
        public static bool isShowRegisterForm = false;

        public enum StateType {
            STATE_OFFLINE = 1,
            STATE_ONLINE = 2,
            STATE_CONNECTING = 3
        };

        /// <summary>
        /// Shared by every thread. switchProc reads it once to choose a branch, and the connecting
        /// loop reads it again on each pass to know when to stop.
        /// </summary>
        public static StateType state = StateType.STATE_OFFLINE;

        public enum MsgType {
            MSG_NOTIFY = 1,
            MSG_COMMAND_RETURN = 2,
            MSG_LEAVE_WORD = 3,
            MSG_DOC = 4
        };

        public enum ReceiveFileActionType {
            AS_A_GROUP_SEND_FILE = 1,
            AS_A_SHARE_FILE_TO_LIBRERY = 2,
            WAIT_USER_CHOICE = 3
        };

        public enum ReceiveMessageActionType {
            AS_A_CHAT_MESSAGE = 1,
            AS_A_NOTIFY_MESSAGE = 2,
            AS_A_LEAVE_MESSAGE = 3,
            WAIT_USER_CHOICE = 4
        };
    #endregion


    #region 静态变量
        public static string RemeberMSNId = "" ;
        public static string RemeberMSNPassword = "" ;
        public static DateTime createDate;
        public static string BaseDir = "" ;
        public static string BaseRegDir = "Software\\TeamMSNV3Standand" ;
        public static string ConfigRegDir = "Setting" ;
        public static string RunRegDir = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
        public static string DBName = "commdata.mdb" ;
        public static string FileStore = "filestore" ;
        public static string Templet = "templet" ;
        public static string PathSeperator = "\\" ;
        /// <summary>
        /// MIME header for an outgoing plain-text message, declaring UTF-8 text and a message font
        /// and colour.
        /// </summary>
        public static string MsgHeader = "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=UTF-8\r\nX-MMS-IM-Format: FN=Trebuchet%20MS; EF=; CO=800000; CS=0; PF=22";
        public static string AppName = "TeamMSNV3Standand" ;
        /// <summary>
        /// Days left in the trial. checkRegCode replaces it with the stored count, and 31 is used
        /// when nothing is stored yet.
        /// </summary>
        public static int availableDay = 31;

        public static string RegisterId = "";
        public static string RegisterCode = "";
        /// <summary>
        /// Name, without extension, of the marker file that records the last day counted against
        /// the trial. init loads it from TempFile.
        /// </summary>
        public static string tempFileName = "";
        public static string CPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Explorer\\WPAHandlers";
        public static string DPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\DeviceSettings";
        public static string PublicKey = "<RSAKeyValue><Modulus>6PWMbcmAhXUu4wYmxiwUcAYNbOWC+nCSL39DEE7152fIeuabdGq/2BajUeTCLMCoEkDA0NAzCsJ/00RA4Sv/Gw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public static string[] Colors = new string[]{"ff00", "ff00ff", "ff0000", "ff", "808000", "800080", "800000", "8080", "8000", "80"} ;

    #endregion

        public static FrmMain frmMain = null;
        public static FrmTrayIcon frmTrayIcon = null;
        public static FrmRegister frmRegister = null;
        public static Team CurrentTeam = null ;
        public static GroupServer Server = null ;
        /// <summary>
        /// Worker that displays the current state. doSwitch replaces it on every state change.
        /// </summary>
        private static Thread switchThread = null;

        #region 初始化应用程序
        [STAThread]
        static void Main(string[] args) {
            // The "HomePage" argument only opens a web page and returns, so it skips all
            // initialisation.
            if (args != null && args.Length > 0 && args[0].Equals("HomePage")) {
                System.Diagnostics.Process homePage = new System.Diagnostics.Process();
                homePage.StartInfo.FileName = "http://www.homepage.example";
                homePage.Start();
                return;
            }

            BaseDir = Assembly.GetExecutingAssembly().Location;
            BaseDir = Path.GetDirectoryName(BaseDir);
            // This rewrites the relative "Setting" into the full path
            // "Software\TeamMSNV3Standand\Setting". init and the two-argument saveConfigValue
            // depend on that full path, so this must run before init.
            ConfigRegDir = BaseRegDir + PathSeperator + ConfigRegDir;
            Templet = BaseDir + PathSeperator + Templet;

            init();
            Server = GroupServer.getInstance();
            frmTrayIcon = new FrmTrayIcon() ;
            frmMain = new FrmMain() ;

            // This runs after both forms exist so that a valid code can set their registered flag.
            // It must also run before showMainWindow, which reads the isShowRegisterForm value
            // this call sets.
            checkRegCode(RegisterId, RegisterCode);

            frmTrayIcon.switchOffline() ;
            if(isShowMainWindow) {
                showMainWindow() ;
            }
            // Auto sign-in needs a team, a non-empty password and the team's auto-sign-in flag.
            // The state is set to connecting before Online, so the animation starts right away.
            if(CurrentTeam != null && CurrentTeam.MSNPassword.Length > 0 && CurrentTeam.isAutoSignIn) {
                switchConnecting() ;
                CurrentTeam.Online() ;
            }
            // The loop starts with no main form, so closing a window does not end the process;
            // Application.Exit in exitApp does.
            Application.Run();
        }

        private static void init() {

            RegistryKey rk = Utils.getConfigValues(ConfigRegDir);
            // On first run the key is missing. It is created and opened again, and the GetValue
            // defaults below then fill every setting.
            if (rk == null) {
                Utils.error("Con't found some necessary Config infomation, application will rebuid it!");
                Utils.createSubReg(ConfigRegDir);
                rk = Utils.getConfigValues(ConfigRegDir);
            }

            try {
                RemeberMSNId = ""+rk.GetValue("MSNId", "");
                RemeberMSNPassword = "" + rk.GetValue("MSNPassword", "");
                // The password is decrypted only when one is stored, so an empty value stays
                // empty.
                if(RemeberMSNPassword.Length > 0) {
                    RemeberMSNPassword = Utils.Decrypt(RemeberMSNPassword) ;
                }

                tempFileName = rk.GetValue("TempFile", "").ToString();

                // Only the exact string "true" counts as true. saveBoolConfig writes the same
                // strings.
                if (rk.GetValue("IsShowMainWindow", "true").ToString().Equals("true")) {
                    isShowMainWindow = true;
                } else {
                    isShowMainWindow = false;
                }
                if (rk.GetValue("IsRemeberAccount", "false").ToString().Equals("true")) {
                    isRemeberAccount = true;
                } else {
                    isRemeberAccount = false;
                }

                if (rk.GetValue("Mode", "Release").ToString().Equals("Debug")) {
                    isRelease = false;
                }
                RegisterId = ""+rk.GetValue("RegisterId", "");
                RegisterCode = ""+rk.GetValue("RegisterCode", "");
            } catch (Exception e) {
                Utils.error(e.ToString()) ;
            } finally {
                // The key is closed even when reading fails. Errors from Close are ignored.
                try {
                    rk.Close();
                } catch (Exception) {} ;
            }
        }
        #endregion



        #region 切换状态函数
        /**
         * 切换状态
         */
        public static void switchOffline() {
            state = StateType.STATE_OFFLINE;
            doSwitch();
        }
        public static void switchOnline() {
            state = StateType.STATE_ONLINE;
            doSwitch();
        }

        public static void switchConnecting() {
            state = StateType.STATE_CONNECTING;
            doSwitch();
        }

        /// <summary>
        /// Any running worker is stopped before a new one starts, so only the newest state is
        /// shown. The new thread reads state when it runs, not when it is created.
        /// </summary>
        private static void doSwitch() {
            try {
                if (switchThread != null && switchThread.ThreadState == ThreadState.Running) {
                    switchThread.Abort();
                    switchThread.Join();
                }
            } catch (Exception e) {
                Utils.debug(e.ToString());
            }
            try {
                switchThread = new Thread(new ThreadStart(switchProc));
                switchThread.Start();
            } catch (Exception e) {
                Utils.error(e.ToString());
            }
        }

        private static void switchProc() {
            switch (state) {
                case StateType.STATE_OFFLINE:
                    if (frmMain != null && frmMain.Visible) {
                        frmMain.switchOffline();
                    }
                    if (frmTrayIcon != null) {
                        frmTrayIcon.switchOffline();
                    }
                    break;
                case StateType.STATE_ONLINE:
                    if (frmMain != null && frmMain.Visible) {
                        frmMain.switchOnline();
                    }
                    if (frmTrayIcon != null) {
                        frmTrayIcon.switchOnline();
                    }
                    break;
                case StateType.STATE_CONNECTING:
                    if (frmMain != null && frmMain.Visible) {
                        frmMain.switchConnecting();
                    }
                    if (frmTrayIcon != null) {
                        frmTrayIcon.switchConnecting();
                    }
                    // c counts half-second ticks and is handed to both forms. For example, after
                    // three seconds of connecting, setConnectingState has received 0 through 5.
                    // The loop ends at its next check once switchOnline or switchOffline changes
                    // state.
                    long c = 0;
                    while (state == StateType.STATE_CONNECTING) {
                        if (frmTrayIcon != null) {
                            frmTrayIcon.setConnectingState(c);
                        }
                        if (frmMain != null && frmMain.Visible) {
                            frmMain.setConnectingState(c);
                        }
                        c++;
                        Thread.Sleep(500);
                    }
                    break;
            }
        }
        #endregion


        #region SubForm get/set.
        /**
         * 显示主窗体
         */
        public static void showMainWindow() {
            // A hidden window may have missed state changes, because switchProc skips invisible
            // forms. It is brought up to date before Show.
            if (!frmMain.Visible) {
                switch (state) {
                    case StateType.STATE_OFFLINE:
                        frmMain.switchOffline();
                        break;
                    case StateType.STATE_CONNECTING:
                        frmMain.switchConnecting();
                        break;
                    case StateType.STATE_ONLINE:
                        frmMain.switchOnline();
                        break;
                }
                frmMain.Show();
                // The register form follows a failed licence check, or appears whenever the tray's
                // register menu item is visible.
                if (isShowRegisterForm||(frmTrayIcon.mnuRegister.Visible)) {
                    showFrmRegister();
                }
            } else {
                // When already shown, a minimised or maximised window is restored and brought to
                // the front instead of being shown again.
                if (frmMain.WindowState != FormWindowState.Normal) {
                    frmMain.WindowState = FormWindowState.Normal;
                }
                frmMain.Focus();
            }
        }

        public static void exitApp() {
            // The team signs off before the forms are released. Application.Exit then ends the
            // loop started in Main.
            if (CurrentTeam != null) {
                CurrentTeam.Offline();
                CurrentTeam = null ;
            }
            if(frmMain != null) {
                frmMain = null ;
            }
            if(frmTrayIcon != null) {
                frmTrayIcon.exitApp() ;
                frmTrayIcon = null ;
            }
            Application.Exit() ;
        }

        public static void log(string str) {
            // Log lines are dropped while the main window is hidden; nothing buffers them.
            if (frmMain != null && frmMain.Visible) {
                frmMain.addLog(str);
            }
        }

        public static void reloadMessages() {
            frmMain.reloadMessages();
        }

        public static void reloadContacts() {
            if (frmMain != null) {
                frmMain.reloadContacts();
            }
        }

        public static void reloadNotifies() {
            frmMain.reloadNotifies();
        }

        public static void showFrmRegister() {
            // One register form is created and reused on later calls.
            if(frmRegister == null) {
                frmRegister = new FrmRegister() ;
            }
            // Over a visible main window, the form is centred on it and shown through frmMain.
            // Otherwise it is centred on the screen as a dialog.
            if (frmMain != null && frmMain.Visible) {
                frmRegister.StartPosition = FormStartPosition.CenterParent;
                frmMain.showFrmRegister();
            } else {
                frmRegister.StartPosition = FormStartPosition.CenterScreen;
                FrmMain.showDialog(frmRegister, null) ;
            }
        }

        public static void ContactOnline(ContactEventArgs e) {
            if (frmMain != null) {
                frmMain.ContactOnline(e) ;
            }
        }

        public static void ContactOffline(ContactEventArgs e) {
            if (frmMain != null) {
                frmMain.ContactOffline(e);
            }
        }
        #endregion

        #region 注册相关
        /// <summary>
        /// The parameters hide the static fields of the same names, so the padding below changes
        /// only the local copy. The padded value is what gets saved. A valid code stores the id and
        /// code and marks both forms registered. Otherwise the trial counter is run. Either way,
        /// isShowRegisterForm ends up as the opposite of the result.
        /// </summary>
        public static bool checkRegCode(string RegisterId, string RegisterCode) {
            bool isRegisted = false;

            // Brings the id to exactly 16 characters. Longer ids are cut in one pass, and shorter
            // ones are padded with spaces, so "ABC" becomes "ABC" followed by 13 spaces.
            while (RegisterId.Length > 16) {
                RegisterId = RegisterId.Substring(0, 16);
            }
            while (RegisterId.Length < 16) {
                RegisterId = RegisterId + " ";
            }

            ASCIIEncoding ByteConverter = new ASCIIEncoding();
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

            RSA.FromXmlString(PublicKey);
            RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);

            // The code must be a Base64 PKCS#1 v1.5 signature, using MD5, of the padded id's ASCII
            // bytes, checked against the embedded public key.
            RSADeformatter.SetHashAlgorithm("MD5");
            // An empty or malformed code throws inside the check; it counts as not verified.
            bool isVerified = false;
            try {
                isVerified = RSADeformatter.VerifySignature(ByteConverter.GetBytes(RegisterId), Convert.FromBase64String(RegisterCode));
            } catch (Exception) {
            }
            // If saving to the registry throws, isRegisted stays false even though the code
            // verified.
            if(RegisterId != null && RegisterId.Length == 16
                                   && isVerified) {
                RegistryKey rk = Utils.getConfigValues(ConfigRegDir);
                try {
                    rk.SetValue("RegisterId", RegisterId);
                    rk.SetValue("RegisterCode", RegisterCode);
                    isRegisted = true;
                    if (frmMain != null) {
                        frmMain.setIsRegisted(isRegisted);
                    }
                    if (frmTrayIcon != null) {
                        frmTrayIcon.setIsRegisted(isRegisted);
                    }
                } catch (Exception) {
                } finally {
                    rk.Close();
                }
            } else {
                string retstr;
                DateTime time = System.DateTime.Now;
                DateTime usedTime = time;
                
                if(!Utils.isRegExist(CPath)) {
                    Utils.createSubReg(CPath) ;
                }
                RegistryKey rk = Utils.getConfigValues(CPath);
                try {
                    // This key holds the encrypted first-run time. When nothing readable is
                    // stored, toDate here falls back to now. That equality check makes the current
                    // time get written as the first-run time.
                    retstr = "" + rk.GetValue("Default", "");
                    if(retstr.Length > 0) {
                        retstr = Utils.Decrypt(retstr);
                    }
                    createDate = Utils.toDate(retstr, time);
                    if(createDate.Equals(time)) {
                        rk.SetValue("Default", Utils.Encrypt(createDate.ToString()));
                    }
                    createDate = createDate.AddMonths(1);
                } catch (Exception) {
                } finally {
                    rk.Close();
                }
                
                if (!Utils.isRegExist(DPath)) {
                    Utils.createSubReg(DPath) ;
                }
                rk = Utils.getConfigValues(DPath);
                try {
                    // This key holds the encrypted count of remaining days, which starts at 31.
                    retstr = "" + rk.GetValue("Default", "");
                    if (retstr.Length > 0) {
                        retstr = Utils.Decrypt(retstr);
                    }
                    availableDay = Utils.toInt(retstr, 31);
                    if(availableDay > 0) {
                        // The marker's creation time marks the last day counted. It is looked for
                        // in the temp directory first and then in the system directory. If neither
                        // exists, usedTime stays equal to now.
                        retstr = Path.GetTempPath() + Path.DirectorySeparatorChar + tempFileName + ".tmp";
                        if(File.Exists(retstr)) {
                            usedTime = File.GetCreationTime(retstr);
                        } else {
                            retstr = Environment.SystemDirectory + Path.DirectorySeparatorChar + tempFileName + ".tmp";
                            if (File.Exists(retstr)) {
                                usedTime = File.GetCreationTime(retstr);
                            }
                        }
    
                        // A marker from an earlier calendar day costs one day. For example, 31
                        // with yesterday's marker becomes 30. A marker from today leaves the count
                        // alone, and usedTime keeps the marker time, so nothing is written below.
                        if(!usedTime.Equals(time)) {
                            if (!usedTime.ToShortDateString().Equals(time.ToShortDateString())) {
                                usedTime = time;
                                availableDay = availableDay - 1;
                            }
                        }
                    }

                    // This runs when a day was just counted, when no marker was found, or when the
                    // count is already 0 or less. It saves the count and makes a new marker.
                    if (usedTime.Equals(time)) {
                        retstr = "" + availableDay;
                        rk.SetValue("Default", Utils.Encrypt(retstr));

                        // GetTempFileName creates an empty uniquely named .tmp file in the temp
                        // directory. That file is the first marker, and its copy in the system
                        // directory is the second.
                        retstr = Path.GetTempFileName();
                        retstr = Path.GetFileNameWithoutExtension(retstr);
                        // The marker name is saved under TempFile so that init can read it as
                        // tempFileName on the next start, even where the copy below fails.
                        saveConfigValue("TempFile", retstr);
                        string retstr2 = Path.GetTempPath() + Path.DirectorySeparatorChar + retstr + ".tmp";
                        string retstr3 = Environment.SystemDirectory + Path.DirectorySeparatorChar + retstr + ".tmp";
                        File.Copy(retstr2, retstr3, true);
                    }
                } catch (Exception e) {
                    Utils.error(e.ToString());
                } finally {
                    rk.Close();
                }
            }
            
            isShowRegisterForm = !isRegisted;
                
            return isRegisted;
        }

        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public static object getRegCodeObj() {
            return "";
        }
        #endregion


        #region 配置文件维护的函数
        /// <summary>
        /// subPath is relative to BaseRegDir; for example, "Setting" opens the same key as
        /// ConfigRegDir.
        /// </summary>
        public static RegistryKey getConfigValues(string subPath) {
            return Utils.getConfigValues(BaseRegDir + PathSeperator + subPath);
        }

        /// <summary>
        /// Creates the key if needed and then opens it, so callers get an opened key.
        /// </summary>
        public static RegistryKey createSubConfig(string subPath) {
            if(!Utils.isRegExist(BaseRegDir + PathSeperator + subPath)) {
                Utils.createSubReg(BaseRegDir + PathSeperator + subPath);
            }
            return Utils.getConfigValues(BaseRegDir + PathSeperator + subPath);
        }

        public static void setIsAutoRun(bool tIsAutoRun) {
            isAutoRun = tIsAutoRun;
            if(isAutoRun) {
                // Adds or removes the entry under the Run key, named AppName and pointing to the
                // current executable. Only the in-memory flag records the setting here.
                Utils.saveSignConfigValue(RunRegDir, AppName, Application.ExecutablePath) ;
            } else {
                Utils.deleteSignConfigValue(RunRegDir, AppName);
            }
        }

        public static void setIsShowMainWindow(bool tIsShowMainWindow) {
            isShowMainWindow = tIsShowMainWindow;
            saveBoolConfig("IsShowMainWindow", isShowMainWindow);
        }

        public static void setIsRemeberAccount(bool tIsRemeberAccount) {
            isRemeberAccount = tIsRemeberAccount;
            saveBoolConfig("IsRemeberAccount", isRemeberAccount);

            // Turning remembering off clears both in-memory values. Both are written either way,
            // so the stored account always matches the flag. The password is encrypted even when
            // it is empty.
            if(!isRemeberAccount) {
                RemeberMSNId = "";
                RemeberMSNPassword = "";
            }
            saveConfigValue("MSNId", RemeberMSNId);
            saveConfigValue("MSNPassword", Utils.Encrypt(RemeberMSNPassword) );
        }

        /// <summary>
        /// Writes "true" or "false", the only forms init's checks recognise, under a key relative
        /// to BaseRegDir.
        /// </summary>
        public static void saveBoolConfig(string subPath, string itemName, bool itemValue) {
            if (itemValue) {
                saveConfigValue(subPath, itemName, "true") ;
            } else {
                saveConfigValue(subPath, itemName, "false");
            }
        }

        public static void saveBoolConfig(string itemName, bool itemValue) {
            if (itemValue) {
                saveConfigValue(itemName, "true");
            } else {
                saveConfigValue(itemName, "false");
            }
        }

        public static void saveConfigValue(string subPath, string itemName, string itemValue) {
            Utils.saveSignConfigValue(BaseRegDir + PathSeperator + subPath, itemName, itemValue);
        }

        /// <summary>
        /// Unlike the three-argument overload, this uses ConfigRegDir as it stands. It therefore
        /// relies on Main having already made ConfigRegDir a full path.
        /// </summary>
        public static void saveConfigValue(string itemName, string itemValue) {
            Utils.saveSignConfigValue(ConfigRegDir, itemName, itemValue);
        }
    #endregion


        #region 一些会话消息函数。
        public static void NextMsgColor() {

        }
        #endregion
    }
}
