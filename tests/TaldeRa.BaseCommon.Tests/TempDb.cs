/*
 * A test fixture that makes a uniquely named folder under the system temp path, creates SQLite
 * files in it through SqliteHelper and deletes it on disposal. Person is the row type that
 * SqliteHelper maps to the Person table.
 */
using System;
using System.Data;
using System.IO;
using TaldeRa.BaseCommon.Data;

namespace TaldeRa.BaseCommon.Tests
{
    public class Person
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// A temporary folder of SQLite files, made through SqliteHelper itself.
    /// </summary>
    public class TempDb : IDisposable
    {
        /// <summary>
        /// Tests compare this verbatim with the DDL read back from files.
        /// </summary>
        public const string PersonDdl = "CREATE TABLE Person ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Age INT)";

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "db" + Guid.NewGuid().ToString("N"));

        public TempDb()
        {
            Directory.CreateDirectory(Dir);
        }

        public string PathOf(string name)
        {
            return Path.Combine(Dir, name);
        }

        /// <summary>
        /// A file with the Person table and the given people, as a connection string.
        /// </summary>
        public string WithPeople(string name, string password, params string[] names)
        {
            // A null password leaves the file unencrypted, and any other value is appended as
            // Password=.
            string connection = "Data Source=" + PathOf(name) + (password == null ? "" : ";Password=" + password);
            SqliteHelper.CreateTableCommand(connection, PersonDdl);
            // Age is 20 plus the position, so the first name gets 20.
            for (int i = 0; i < names.Length; i++)
                SqliteHelper.Insert(connection, new Person { Name = names[i], Age = 20 + i });
            return connection;
        }

        public static long Count(string connection, string table)
        {
            // table is joined into the SQL as text, so callers may pass a table name followed by a
            // where clause.
            return Convert.ToInt64(SqliteHelper.ExecuteScalar(connection, CommandType.Text, "select count(*) from " + table));
        }

        public void Dispose()
        {
            // Pooled connections can keep the files open, so the pools are cleared before
            // deleting, and any remaining IOException is ignored.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
