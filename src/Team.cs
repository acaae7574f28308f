/*
 * Represents one team account: its MSN credentials, its settings, its MSN proxy and an open
 * connection to its own database. The constructor only sets defaults and derives the team's name
 * and file store path. Setup must run before Online, Query, Excute, getQueryStr or isExist, since
 * it builds the team directory, copies the template database if none exists, loads saved settings,
 * creates the proxy and opens the connection. Each setter updates its field and then saves the
 * value in the config under the team's Name, which initTeamConfig reads back on the next Setup.
 * UnSetup stops the proxy, closes the connection and clears both.
 */
using System;
using System.Data.OleDb;
using Microsoft.Win32;

namespace TeamMSN.v3.Standand
{
    /**
      *  * TeamMSN团队类
      *  */
    public class Team
    {
        public MSNProxy Proxy = null;      //对应MSN服务代理
        public OleDbConnection DB = null;      //MSN共享库连接
        public String MSNId;             //Team的MSNId
        public String MSNPassword;       //Team的MSN密码
        public String Name;              //TEAM的本地唯一名字，其实就是在把@替换成_
        public bool isAutoSignIn = false; //Team帐户是否自动登录
        public bool isAllowUserLeaveOnChat = false; //是否允许用户离开对话
        public bool isRemeberAccount = false;   //是否记住帐户密码
        public String FileStoreDir;      // 对应中转站文件目录
        /**对应MSN管理员账号*/
        public String adminAccount;
        /** 系统对对方发来的信息所作的处理类型 */
        public TeamMSNApp.ReceiveMessageActionType receiveMessageAction;
        /** 系统对对方发来文件的处理类型 */
        public TeamMSNApp.ReceiveFileActionType receiveFileAction;

        public Team(String tMSNId, String tMSNPassword)
        {
            this.MSNId = tMSNId;
            this.MSNPassword = tMSNPassword;
            this.receiveMessageAction = TeamMSNApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE;
            this.receiveFileAction = TeamMSNApp.ReceiveFileActionType.AS_A_SHARE_FILE_TO_LIBRERY;
            this.Name = this.MSNId.Replace("@", "_");
            // The file store lies inside the team directory that Setup builds, so Setup creates
            // the team directory first and this one after it.
            this.FileStoreDir = TeamMSNApp.BaseDir + TeamMSNApp.PathSeperator + this.Name + TeamMSNApp.PathSeperator + TeamMSNApp.FileStore;
            this.adminAccount = "";
        }

        /** 对团队进行一系列初始化工作 */
        public void Setup()
        {
            String TeamDir;
            //团队共享库(团队根目录)
            TeamDir = TeamMSNApp.BaseDir + TeamMSNApp.PathSeperator + this.Name;
            if (!System.IO.Directory.Exists(TeamDir))
            {
                System.IO.Directory.CreateDirectory(TeamDir);
            }

            /** 确定TEAM数据库 */
            //如果本地共享数据库没有创建
            if (!System.IO.File.Exists(TeamDir + TeamMSNApp.PathSeperator + TeamMSNApp.DBName))
            {
                // The template is copied only when no database exists yet, so an existing team's
                // data is kept across runs.
                System.IO.File.Copy(TeamMSNApp.Templet + TeamMSNApp.PathSeperator + TeamMSNApp.DBName, TeamDir + TeamMSNApp.PathSeperator + TeamMSNApp.DBName);
            }

            //中转站目录确定
            if (!System.IO.Directory.Exists(this.FileStoreDir))
            {
                System.IO.Directory.CreateDirectory(this.FileStoreDir);
            }

            // Saved settings are loaded before the proxy is built, so the proxy receives a team
            // whose fields already hold the stored values rather than the constructor defaults.
            initTeamConfig();

            //初始化对应该团队的MSNProxy对象
            this.Proxy = new MSNProxy(this);
            // The connection is opened last; if Open throws, Proxy is already assigned while DB
            // holds an unopened connection.
            this.DB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TeamDir + TeamMSNApp.PathSeperator + TeamMSNApp.DBName);
            this.DB.Open();
        }

        /** 关闭数据库等资源 */
        public void UnSetup()
        {
            // Each release step has its own try, so a failure stopping the proxy still lets the
            // database close. If Setup never ran, the null references throw and are swallowed, so
            // UnSetup can be called at any time.
            try
            {
                this.Proxy.StopMSNProxyServer();
            }
            catch (Exception) { }
            this.Proxy = null;

            try
            {
                this.DB.Close();
            }
            catch (Exception) { }
            this.DB = null;
        }

        /** 创建新的Team数据库连接 */
        public OleDbConnection newCon()
        {
            // Returns a separate, unopened connection to the same database file; the caller must
            // open and close it, and it does not share the DB field's state.
            return new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + TeamMSNApp.BaseDir + TeamMSNApp.PathSeperator + this.Name + TeamMSNApp.PathSeperator + TeamMSNApp.DBName);
        }

        /** 从特定数据库中得到数据集 */
        public OleDbDataReader Query(String SQL, params object[] values)
        {
            // This helper and the three below it run on the shared DB connection, so they need
            // Setup to have run and UnSetup not yet. The values are handed to Utils along with the
            // SQL.
            return Utils.Query(SQL, this.DB, values);
        }

        /** 从特定数据库中进行操作 */
        public void Excute(String SQL, params object[] values)
        {
            Utils.Excute(SQL, this.DB, values);
        }

        /** 从特定数据库结果集中获取查询结果 */
        public String getQueryStr(String SQL, params object[] values)
        {
            return Utils.getQueryStr(SQL,this.DB, values);
        }

        /** 判断查询结果是否存在 */
        public bool isExist(String SQL, params object[] values)
        {
            return Utils.isExist(SQL, this.DB, values);
        }

        /** 设置是否自动登陆 */
        public void setIsAutoSignIn(bool tIsAutoSignIn)
        {
            this.isAutoSignIn = tIsAutoSignIn;
            // The field is set before the save, so a failed save still leaves the new value in
            // memory for this session.
            TeamMSNApp.saveBoolConfig(this.Name, "IsAutoSignIn", this.isAutoSignIn);
        }

        /** 设置是否允许用户离开对话 */
        public void setIsAllowUserLeaveOnChat(bool tIsAllowUserLeaveOnChat)
        {
            this.isAllowUserLeaveOnChat = tIsAllowUserLeaveOnChat;
            TeamMSNApp.saveBoolConfig(this.Name, "IsAllowUserLeaveOnChat", this.isAllowUserLeaveOnChat);
        }

        /** 设置是否记住帐户密码 */
        public void setIsRemeberAccount(bool tIsRemeberAccount)
        {
            this.isRemeberAccount = tIsRemeberAccount;
            TeamMSNApp.saveBoolConfig(this.Name, "IsRemeberAccount", this.isRemeberAccount);
        }


        /** 设置系统对对方发送来的消息处理方式 */
        public void setReceiveMessageAction(TeamMSNApp.ReceiveMessageActionType tReceiveMessageAction)
        {
            this.receiveMessageAction = tReceiveMessageAction;
            // The enum is stored as its integer text, for example 2 becomes "2", which is the form
            // initTeamConfig checks for.
            TeamMSNApp.saveConfigValue(this.Name, "ReceiveMessageAction", ((int)this.receiveMessageAction) + "");
        }
        /** 设置系统对对方发送来的文件处理方式 */
        public void setReceiveFileAction(TeamMSNApp.ReceiveFileActionType tReceiveFileAction)
        {
            this.receiveFileAction = tReceiveFileAction;
            TeamMSNApp.saveConfigValue(this.Name, "ReceiveFileAction", ((int)this.receiveFileAction) + "");
        }

        /** 获取保存的团队配置 */
        private void initTeamConfig()
        {
            String value = "";
            // If the team has no config subkey yet, one is created, so the reads below get a key
            // instead of null.
            RegistryKey rk = TeamMSNApp.getConfigValues(this.Name);
            if (null == rk)
            {
                rk = TeamMSNApp.createSubConfig(this.Name);
            }

            try
            {
                // A missing value defaults to "1". Only "1" to "4" are parsed, and any other text
                // falls back to AS_A_CHAT_MESSAGE, so int.Parse never sees bad input.
                value = rk.GetValue("ReceiveMessageAction", "1").ToString();
                if (value.Equals("1") || value.Equals("2") || value.Equals("3") || value.Equals("4"))
                {
                    this.receiveMessageAction = (TeamMSNApp.ReceiveMessageActionType)int.Parse(value);
                }
                else
                {
                    this.receiveMessageAction = TeamMSNApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE;
                }

                // A missing value defaults to "2", and only "1" to "3" are accepted.
                value = rk.GetValue("ReceiveFileAction", "2").ToString();
                if (value.Equals("1") || value.Equals("2") || value.Equals("3"))
                {
                    this.receiveFileAction = (TeamMSNApp.ReceiveFileActionType)int.Parse(value);
                }
                else
                {
                    this.receiveFileAction = TeamMSNApp.ReceiveFileActionType.AS_A_SHARE_FILE_TO_LIBRERY;
                }

                // Only the exact text "true" counts as true. "True" or any other value gives
                // false, while a missing value defaults to true.
                if (rk.GetValue("IsAllowUserLeaveOnChat", "true").ToString().Equals("true"))
                {
                    this.isAllowUserLeaveOnChat = true;
                }
                else
                {
                    this.isAllowUserLeaveOnChat = false;
                }

                if (rk.GetValue("IsAutoSignIn", "true").ToString().Equals("true"))
                {
                    this.isAutoSignIn = true;
                }
                else
                {
                    this.isAutoSignIn = false;
                }

                this.adminAccount = rk.GetValue("AdminAccount", "").ToString();

                // Unlike the other flags, this one defaults to false when the value is missing.
                if (rk.GetValue("IsRemeberAccount", "false").ToString().Equals("true"))
                {
                    this.isRemeberAccount = true;
                }
                else
                {
                    this.isRemeberAccount = false;
                }
            }
            catch (Exception e)
            {
                // Errors are only logged. Fields read before the failure keep their loaded values,
                // and the rest keep the constructor defaults.
                Utils.error(e.ToString());
            }
            finally
            {
                try
                {
                    // The key is closed inside its own try, so a failure here cannot hide the
                    // outcome of the reads.
                    rk.Close();
                }
                catch (Exception) { }
            }
        }

        /** 团队设置为上线状态 */
        public void Online()
        {
            // Needs Setup to have created Proxy first, otherwise this throws.
            this.Proxy.StartMSNProxyServer();
        }

        /** 团队设置为下线状态 */
        public void Offline()
        {
            // Unlike Online, this tolerates a team that was never set up or has already been
            // unset.
            if (null != this.Proxy)
            {
                this.Proxy.StopMSNProxyServer();
            }
        }
    }
}
