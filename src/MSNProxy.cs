/*
 * Binds one team to one Messenger. The constructor subscribes to its four events, and each handler
 * passes the event to TeamMSNApp and to the GroupServer at TeamMSNApp.Server, along with the team.
 * StartMSNProxyServer and StopMSNProxyServer sign in and out and switch the application's online
 * state to match. Sends and the contact list pass straight through to the messenger.
 */
using System;
using DotMSN;

namespace TeamMSN.v3.Standand
{
    /// <summary>
    /// MSN服务代理: signs the team's account in and hands what members send to the GroupServer.
    /// </summary>
    public class MSNProxy
    {
        private Team team;
        private Messenger messenger = new Messenger();

        public MSNProxy(Team tTeam)
        {
            team = tTeam;
            messenger.ContactOnline += new ContactEventHandler(messenger_ContactOnline);
            messenger.ContactOffline += new ContactEventHandler(messenger_ContactOffline);
            messenger.MessageReceived += new MessageEventHandler(messenger_MessageReceived);
            messenger.FileReceived += new FileEventHandler(messenger_FileReceived);
        }

        /** 登录MSN */
        public void StartMSNProxyServer()
        {
            // The trial stays in force: an unregistered copy whose days are used up stays offline.
            if (TeamMSNApp.isShowRegisterForm && TeamMSNApp.availableDay <= 0)
            {
                Utils.Log("The trial has ended: register TeamMSN to sign in.");
                TeamMSNApp.switchOffline();
                return;
            }
            try
            {
                // A failed sign-in is logged and switches the application offline. switchOnline is
                // reached only after Connect returns.
                messenger.Connect(team.MSNId, team.MSNPassword);
            }
            catch (Exception e)
            {
                Utils.Log("Sign-in of " + team.MSNId + " failed: " + e.Message);
                TeamMSNApp.switchOffline();
                return;
            }
            Utils.Log(team.MSNId + " signed in.");
            TeamMSNApp.switchOnline();
        }

        /** 注销MSN */
        public void StopMSNProxyServer()
        {
            // The application is switched offline even when there was no connection.
            if (messenger.Connected)
            {
                messenger.CloseConnection();
                Utils.Log(team.MSNId + " signed out.");
            }
            TeamMSNApp.switchOffline();
        }

        public Contact[] getContacts()
        {
            return messenger.Contacts;
        }

        public void SendMessage(Contact contact, string text)
        {
            messenger.SendMessage(contact, text);
        }

        public void SendFile(Contact contact, string fileName, byte[] data)
        {
            messenger.SendFile(contact, fileName, data);
        }

        private void messenger_ContactOnline(object sender, ContactEventArgs e)
        {
            Utils.Log(e.Contact.Name + " (" + e.Contact.Mail + ") is online.");
            // TeamMSNApp is told first, and the robot then sends its welcome and menu.
            TeamMSNApp.ContactOnline(e);
            TeamMSNApp.Server.ContactOnline(team, e.Contact);
        }

        private void messenger_ContactOffline(object sender, ContactEventArgs e)
        {
            Utils.Log(e.Contact.Name + " (" + e.Contact.Mail + ") is offline.");
            TeamMSNApp.ContactOffline(e);
            // The robot drops the member's pending command and leaves any chat.
            TeamMSNApp.Server.ContactOffline(team, e.Contact);
        }

        private void messenger_MessageReceived(object sender, MessageEventArgs e)
        {
            TeamMSNApp.Server.MessageReceived(team, e.Contact, e.Text);
        }

        private void messenger_FileReceived(object sender, FileEventArgs e)
        {
            TeamMSNApp.Server.FileReceived(team, e.Contact, e.FileName, e.Data);
        }
    }
}
