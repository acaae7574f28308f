// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which neither Mono nor this machine has.
// It keeps the data in the SQLite file named by "Data Source" through Mono.Data.Sqlite, takes Jet's
// "delete * from" as it is, and binds OleDb's positional "?" parameters in order.
using System;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb {
    public class OleDbConnection {
        internal SqliteConnection Sqlite;

        public OleDbConnection(string connectionString) {
            Match m = Regex.Match(connectionString, @"Data Source=([^;]*)", RegexOptions.IgnoreCase);
            // Backslashes in the Data Source path become the platform's separator so a Windows
            // path opens under Mono in SQLite; the Jet provider takes the path as written.
            string file = m.Groups[1].Value.Replace('\\', IO.Path.DirectorySeparatorChar);
            Sqlite = new SqliteConnection("Data Source=" + file + ";Version=3");
        }

        public void Open() {
            Sqlite.Open();
        }

        public void Close() {
            Sqlite.Close();
        }
    }

    public class OleDbParameterCollection {
        internal SqliteCommand Command;

        public void AddWithValue(string parameterName, object value) {
            Command.Parameters.Add(new SqliteParameter { Value = value });
        }
    }

    public class OleDbCommand : IDisposable {
        private SqliteCommand command;
        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        public OleDbCommand(string commandText, OleDbConnection connection) {
            string sql = Regex.Replace(commandText, @"^\s*delete\s+\*\s+from", "delete from", RegexOptions.IgnoreCase);
            command = new SqliteCommand(sql, connection.Sqlite);
            Parameters.Command = command;
        }

        public OleDbDataReader ExecuteReader() {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery() {
            return command.ExecuteNonQuery();
        }

        public void Dispose() {
            command.Dispose();
        }
    }

    public class OleDbDataReader {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader tReader) {
            reader = tReader;
        }

        public bool Read() {
            return reader.Read();
        }

        public object GetValue(int ordinal) {
            return reader.GetValue(ordinal);
        }

        public void Close() {
            reader.Close();
        }
    }
}
