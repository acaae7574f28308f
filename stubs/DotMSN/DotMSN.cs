// Stand-in for the DotMSN client library and the MSN service, which can't be had here.
// Its network is this machine: signing in listens on 127.0.0.1 at the port in the environment
// variable MSN_PORT (1863 when unset). Each connection is one team member: the first line is the
// member's address, every further line a message to the robot, and "FILE <name> <base64>" a file.
// What the robot sends a member is written back on that member's connection the same way.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DotMSN {
    public class Contact {
        public string Mail;
        public string Name;
        public bool Online;
        internal StreamWriter Writer;
    }

    public class ContactEventArgs : EventArgs {
        public Contact Contact;

        public ContactEventArgs(Contact tContact) {
            Contact = tContact;
        }
    }

    public class MessageEventArgs : ContactEventArgs {
        public string Text;

        public MessageEventArgs(Contact tContact, string tText) : base(tContact) {
            Text = tText;
        }
    }

    public class FileEventArgs : ContactEventArgs {
        public string FileName;
        public byte[] Data;

        public FileEventArgs(Contact tContact, string tFileName, byte[] tData) : base(tContact) {
            FileName = tFileName;
            Data = tData;
        }
    }

    public delegate void ContactEventHandler(object sender, ContactEventArgs e);
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);
    public delegate void FileEventHandler(object sender, FileEventArgs e);

    public class Messenger {
        /// <summary>The contact list, kept while the program runs.</summary>
        private static ArrayList contacts = new ArrayList();
        private TcpListener listener;
        private ArrayList clients = new ArrayList();

        public event ContactEventHandler ContactOnline;
        public event ContactEventHandler ContactOffline;
        public event MessageEventHandler MessageReceived;
        public event FileEventHandler FileReceived;

        public bool Connected {
            get { return listener != null; }
        }

        public Contact[] Contacts {
            get { lock (contacts) { return (Contact[])contacts.ToArray(typeof(Contact)); } }
        }

        /// <summary>Signs in; throws when the port can't be opened.</summary>
        public void Connect(string account, string password) {
            string port = Environment.GetEnvironmentVariable("MSN_PORT");
            listener = new TcpListener(IPAddress.Loopback, port == null || port == "" ? 1863 : int.Parse(port));
            try {
                listener.Start();
            } catch (Exception) {
                listener = null;
                throw;
            }
            Thread accept = new Thread(new ParameterizedThreadStart(acceptProc));
            accept.IsBackground = true;
            accept.Start(listener);
        }

        public void CloseConnection() {
            if (listener == null) {
                return;
            }
            listener.Stop();
            listener = null;
            lock (clients) {
                foreach (TcpClient client in clients) {
                    client.Close();
                }
                clients.Clear();
            }
        }

        public void SendMessage(Contact contact, string text) {
            StreamWriter writer = contact.Writer;
            if (writer == null) {
                return;
            }
            try {
                lock (writer) {
                    writer.Write(text + "\n");
                }
            } catch (Exception) {
            }
        }

        public void SendFile(Contact contact, string fileName, byte[] data) {
            SendMessage(contact, "FILE " + fileName + " " + Convert.ToBase64String(data));
        }

        private void acceptProc(object state) {
            TcpListener tListener = (TcpListener)state;
            try {
                while (true) {
                    TcpClient client = tListener.AcceptTcpClient();
                    lock (clients) {
                        clients.Add(client);
                    }
                    Thread reader = new Thread(new ParameterizedThreadStart(clientProc));
                    reader.IsBackground = true;
                    reader.Start(client);
                }
            } catch (Exception) {
                // The listener was stopped: signed out.
            }
        }

        private void clientProc(object state) {
            TcpClient client = (TcpClient)state;
            Contact contact = null;
            try {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                string line = reader.ReadLine();
                if (line == null || line.Trim() == "") {
                    return;
                }
                contact = findContact(line.Trim());
                contact.Writer = new StreamWriter(stream, new UTF8Encoding(false));
                contact.Writer.AutoFlush = true;
                contact.Online = true;
                if (ContactOnline != null) {
                    ContactOnline(this, new ContactEventArgs(contact));
                }
                while ((line = reader.ReadLine()) != null) {
                    line = line.TrimEnd('\r');
                    string[] parts = line.Split(new char[] { ' ' }, 3);
                    byte[] data = null;
                    if (parts.Length == 3 && parts[0] == "FILE") {
                        try {
                            data = Convert.FromBase64String(parts[2]);
                        } catch (FormatException) {
                        }
                    }
                    if (data != null) {
                        if (FileReceived != null) {
                            FileReceived(this, new FileEventArgs(contact, parts[1], data));
                        }
                    } else if (MessageReceived != null) {
                        MessageReceived(this, new MessageEventArgs(contact, line));
                    }
                }
            } catch (Exception) {
                // The connection broke or was closed on sign-out.
            } finally {
                client.Close();
                lock (clients) {
                    clients.Remove(client);
                }
                if (contact != null) {
                    contact.Online = false;
                    contact.Writer = null;
                    if (ContactOffline != null) {
                        ContactOffline(this, new ContactEventArgs(contact));
                    }
                }
            }
        }

        private static Contact findContact(string mail) {
            lock (contacts) {
                foreach (Contact contact in contacts) {
                    if (contact.Mail == mail) {
                        return contact;
                    }
                }
                Contact created = new Contact();
                created.Mail = mail;
                // The name is the part of the mail before '@', whereas DotMSN gives the contact's
                // display name from the service.
                created.Name = mail.Split('@')[0];
                contacts.Add(created);
                return created;
            }
        }
    }
}
