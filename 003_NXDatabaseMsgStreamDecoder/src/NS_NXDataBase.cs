using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace NS_NXDataBase
{
    /// <summary>
    /// The recorded byte stream of one session.
    /// </summary>
    public class MTXSessionByteStreamItem
    {
        public byte[] ByteStream = null;

        public long StreamByteCount
        {
            get { return ByteStream == null ? 0 : ByteStream.Length; }
        }
    }

    /// <summary>
    /// Name/value pair of a session file (device serial number, model, ...).
    /// </summary>
    public class NameValueItem
    {
        public int ID;
        public string Name;
        public string Value;
    }

    /// <summary>
    /// A session file (.nxdb) is one SQLite file. Each call opens and closes its own connection;
    /// a read never creates a missing file.
    /// </summary>
    internal static class NXDataBase_File
    {
        /// <summary>
        /// The program joins paths with '\'; the SQLite library takes the path as it is.
        /// </summary>
        internal static string NXGet_FilePath(string dbFilePath)
        {
            return dbFilePath.Replace('\\', Path.DirectorySeparatorChar);
        }

        internal static SqliteConnection NXOpen_Connection(string dbFilePath, bool isWrite)
        {
            SqliteConnectionStringBuilder csb = new SqliteConnectionStringBuilder()
            {
                DataSource = dbFilePath,
                Mode = isWrite ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadOnly,
                Pooling = false
            };
            SqliteConnection connection = new SqliteConnection(csb.ToString());
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// The table that holds the session's one byte stream row.
    /// </summary>
    public class MTXSessionByteStream_Table
    {
        private string nxDBFilePath;

        public MTXSessionByteStream_Table(string dbFilePath)
        {
            nxDBFilePath = NXDataBase_File.NXGet_FilePath(dbFilePath);
        }

        /// <summary>
        /// Stores item as the session's byte stream, creating the file and table when missing.
        /// </summary>
        public void UpdateItem(MTXSessionByteStreamItem item)
        {
            using (SqliteConnection connection = NXDataBase_File.NXOpen_Connection(nxDBFilePath, true))
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS MTXSessionByteStream (ID INTEGER PRIMARY KEY, StreamByteCount INTEGER, ByteStream BLOB);" +
                    "INSERT OR REPLACE INTO MTXSessionByteStream (ID, StreamByteCount, ByteStream) VALUES (1, $count, $stream);";
                cmd.Parameters.AddWithValue("$count", item.StreamByteCount);
                cmd.Parameters.AddWithValue("$stream", item.ByteStream);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the stored byte stream, or null when the table holds none. A missing file or a
        /// file that is no session database throws.
        /// </summary>
        public MTXSessionByteStreamItem GetByteStreamItem()
        {
            using (SqliteConnection connection = NXDataBase_File.NXOpen_Connection(nxDBFilePath, false))
            using (SqliteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = "SELECT ByteStream FROM MTXSessionByteStream WHERE ID = $id;";
                cmd.Parameters.AddWithValue("$id", 1);
                object result = cmd.ExecuteScalar();
                if (result == null || result is DBNull)
                    return null;
                return new MTXSessionByteStreamItem() { ByteStream = (byte[])result };
            }
        }
    }

    /// <summary>
    /// The session file's name/value table.
    /// </summary>
    public class NameValueTable
    {
        private string nxDBFilePath;

        public NameValueTable(string dbFilePath)
        {
            nxDBFilePath = NXDataBase_File.NXGet_FilePath(dbFilePath);
        }

        /// <summary>
        /// Adds the items to the table, creating the file and table when missing.
        /// </summary>
        public void InsertAll(List<NameValueItem> items)
        {
            using (SqliteConnection connection = NXDataBase_File.NXOpen_Connection(nxDBFilePath, true))
            {
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE IF NOT EXISTS NameValue (ID INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Value TEXT);";
                    cmd.ExecuteNonQuery();
                }
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (NameValueItem item in items)
                    {
                        using (SqliteCommand cmd = connection.CreateCommand())
                        {
                            cmd.Transaction = transaction;
                            cmd.CommandText = "INSERT INTO NameValue (Name, Value) VALUES ($name, $value);";
                            cmd.Parameters.AddWithValue("$name", (object)item.Name ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("$value", (object)item.Value ?? DBNull.Value);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Looks the item up by Name; on a hit copies ID and Value into it (the latest row when the
        /// name was added more than once). A miss, a missing file or a file that holds no such
        /// table leaves the item as it is and returns false.
        /// </summary>
        public bool FindItem(NameValueItem item)
        {
            if (File.Exists(nxDBFilePath) == false)
                return false;
            try
            {
                using (SqliteConnection connection = NXDataBase_File.NXOpen_Connection(nxDBFilePath, false))
                using (SqliteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT ID, Value FROM NameValue WHERE Name = $name ORDER BY ID DESC LIMIT 1;";
                    cmd.Parameters.AddWithValue("$name", (object)item.Name ?? DBNull.Value);
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read() == false)
                            return false;
                        item.ID = (int)reader.GetInt64(0);
                        item.Value = reader.IsDBNull(1) ? null : reader.GetString(1);
                        return true;
                    }
                }
            }
            catch (SqliteException)
            {
                return false;
            }
        }
    }
}
