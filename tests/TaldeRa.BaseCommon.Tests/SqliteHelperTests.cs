/*
 * Exercises SqliteHelper end to end against real SQLite files, each created inside the shared
 * TempDb folder. Most tests seed a Person table with WithPeople, which gives the i-th name Age
 * 20+i, so ann is 20, bob 21 and cy 22 until a test changes them, and several assertions rely on
 * those ages. xUnit builds a new class instance for every test, so each test gets its own temp
 * folder, and Dispose removes that folder afterwards. Calls take either a full connection string
 * or a bare file path, and the tests mix both forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using TaldeRa.BaseCommon.Data;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class SqliteHelperTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs once per test instance, giving each test its own folder of
        /// database files.
        /// </summary>
        private readonly TempDb db = new TempDb();

        /// <summary>
        /// xUnit calls this after each test to delete the folder the test wrote into.
        /// </summary>
        public void Dispose()
        {
            db.Dispose();
        }

        [Fact]
        public void ExecuteCalls_RunSqlWithAndWithoutParameters_AndABareFilePathWorks()
        {
            // ann starts at Age 20 and bob at 21, so the updates below store distinct values, 40
            // and 50, that are looked up afterwards.
            string cs = db.WithPeople("run.db", null, "ann", "bob");
            string path = db.PathOf("run.db");

            // ExecuteNonQuery returns the affected row count, and exactly one row matches ann.
            Assert.Equal(1, SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "update Person set Age=40 where Name='ann'"));
            Assert.Equal(1, SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "update Person set Age=@age where Name=@name",
                new SQLiteParameter("@age", 50), new SQLiteParameter("@name", "bob")));
            Assert.Equal(40, Convert.ToInt32(SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select Age from Person where Name='ann'")));
            Assert.Equal(50, Convert.ToInt32(SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select Age from Person where Name=@n", new SQLiteParameter("@n", "bob"))));

            // A bare file path is passed here instead of a connection string, and both seeded rows
            // come back.
            Assert.Equal(2, SqliteHelper.ExecuteDataset(path, CommandType.Text, "select * from Person").Tables[0].Rows.Count);
            Assert.Single(SqliteHelper.ExecuteDataset(cs, CommandType.Text, "select * from Person where Age=@a", new SQLiteParameter("@a", 50)).Tables[0].Rows);
            // This GetDataSet overload takes a table name and a where clause without the keyword;
            // only bob was set to 50.
            Assert.Equal("bob", SqliteHelper.GetDataSet(cs, "Person", "Age=50").Tables[0].Rows[0]["Name"]);
            // The two-argument overload takes a full select statement instead.
            Assert.Equal(2, SqliteHelper.GetDataSet(path, "select * from Person").Tables[0].Rows.Count);

            // Records every connection opened while the reader calls run, so the test can check
            // afterwards that disposing each reader closed its connection.
            var opened = new List<SQLiteConnection>();
            SQLiteConnectionEventHandler keep = (sender, e) =>
            {
                if (e.EventType == SQLiteConnectionEventType.Opened) opened.Add((SQLiteConnection)sender);
            };
            // SQLiteConnection.Changed is a static event, so the handler is removed again below;
            // otherwise it would keep recording connections opened by later code.
            SQLiteConnection.Changed += keep;
            // Rows are ordered by ID, so ann, which was inserted first, is read first.
            using (IDataReader reader = SqliteHelper.ExecuteIDataReader(path, CommandType.Text, "select Name from Person order by ID"))
            {
                Assert.True(reader.Read());
                Assert.Equal("ann", reader.GetString(0));
            }
            using (IDataReader reader = SqliteHelper.ExecuteIDataReader(path, CommandType.Text, "select Name from Person where Age=@a", new SQLiteParameter("@a", 50)))
            {
                Assert.True(reader.Read());
                Assert.Equal("bob", reader.GetString(0));
            }
            using (IDataReader reader = SqliteHelper.GetIDataReader(path, "Person", "Age=40"))
                Assert.True(reader.Read());
            using (IDataReader reader = SqliteHelper.GetIDataReader(cs, "select * from Person"))
                Assert.True(reader.Read());
            SQLiteConnection.Changed -= keep;
            // Four reader calls opened four connections in total, and each one is closed once its
            // reader has been disposed.
            Assert.Equal(4, opened.Count);
            Assert.All(opened, connection => Assert.Equal(ConnectionState.Closed, connection.State));
        }

        [Fact]
        public void ExecuteCalls_SwallowErrors_GivingZeroOrNull()
        {
            // Only the Person table exists, so every statement against Nowhere fails inside the
            // helper.
            string cs = db.WithPeople("bad.db", null, "ann");

            // The failure is not thrown: the non-query reports 0 rows and the data-returning calls
            // give null.
            Assert.Equal(0, SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "update Nowhere set x=1"));
            Assert.Null(SqliteHelper.ExecuteDataset(cs, CommandType.Text, "select * from Nowhere"));
            Assert.Null(SqliteHelper.ExecuteIDataReader(cs, CommandType.Text, "select * from Nowhere"));
            // A null connection string also yields null rather than an exception.
            Assert.Null(SqliteHelper.ExecuteDataset(null, CommandType.Text, "select 1"));
        }

        [Fact]
        public void PasswordFile_IsEncryptedOnDisk_AndReadableOnlyWithItsPassword()
        {
            // WithPeople appends Password= to the connection string, so this file is created
            // encrypted.
            string cs = db.WithPeople("secret.db", "s3cret", "ann");
            string path = db.PathOf("secret.db");

            Assert.Equal("ann", SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select Name from Person"));
            // Opening the same file without the password cannot read it, and the helper returns
            // null instead of throwing.
            Assert.Null(SqliteHelper.ExecuteScalar("Data Source=" + path, CommandType.Text, "select Name from Person"));
            // An unencrypted SQLite file begins with the header text SQLite format 3, so its
            // absence from the raw bytes shows that the content is encrypted.
            Assert.DoesNotContain("SQLite format 3", Encoding.ASCII.GetString(File.ReadAllBytes(path)));
        }

        [Fact]
        public void DatabaseFiles_AreCreatedOpenedAndVacuumed()
        {
            string path = db.PathOf("new.db");
            string cs = "Data Source=" + path;

            // CreateDatabase takes a bare path and returns 1 after creating the file.
            Assert.Equal(1, SqliteHelper.CreateDatabase(path));
            Assert.True(File.Exists(path));
            // OpenDatabase runs the given SQL and reports the outcome as a bool, so invalid SQL
            // gives false.
            Assert.True(SqliteHelper.OpenDatabase(cs, "create table Blob (Data BLOB)"));
            Assert.False(SqliteHelper.OpenDatabase(cs, "not sql"));
            // Writes a 200000-byte zero-filled blob and then deletes it. The freed pages stay in
            // the file, so it remains large until ExecuteZip compacts it.
            SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "insert into Blob values (zeroblob(200000))", new SQLiteParameter[0]);
            SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "delete from Blob");
            long before = new FileInfo(path).Length;

            SqliteHelper.ExecuteZip(cs);

            Assert.True(new FileInfo(path).Length < before);
            // Only checks that the call completes without throwing.
            SqliteHelper.ClearConnection(new SQLiteConnection(cs));
        }

        [Fact]
        public void TableStructure_IsCreatedFoundReadAndChanged()
        {
            // No names are passed, so Person is empty and only its structure is examined.
            string cs = db.WithPeople("shape.db", null);

            Assert.Equal(1, SqliteHelper.ExistsDataBaseTable(cs, "Person"));
            Assert.Equal(0, SqliteHelper.ExistsDataBaseTable(cs, "Nowhere"));
            // GetTableField leaves out the ID key column, while GetTableAllField lists every
            // column in declared order.
            Assert.Equal("Name,Age", SqliteHelper.GetTableField(cs, "Person"));
            Assert.Equal("ID,Name,Age", SqliteHelper.GetTableAllField(cs, "Person"));
            DataTable tables = SqliteHelper.GetTableCommand(cs);
            // GetTableCommand returns one row per table, whose TABLE_DEFINITION holds the CREATE
            // statement exactly as it was issued.
            Assert.Equal(TempDb.PersonDdl, tables.Select("TABLE_NAME='Person'")[0]["TABLE_DEFINITION"]);
            // The path overload, given a null password and an empty last argument, returns the
            // same statement for a single table.
            Assert.Equal(TempDb.PersonDdl, SqliteHelper.GetTableCommandSql(db.PathOf("shape.db"), null, "Person", ""));

            // Returns the string 0 here while adding the column, which the next assertion
            // confirms.
            Assert.Equal("0", SqliteHelper.AddTableColumnSql(cs, "Person", "Email", "TEXT"));
            Assert.Equal("ID,Name,Age,Email", SqliteHelper.GetTableAllField(cs, "Person"));
            // The text '12' is stored while Email is still declared TEXT.
            SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "insert into Person (Name, Email) values ('ann', '12')");
            SqliteHelper.UpdateTableColumnSql(cs, "Person", "Email", "INT");
            // After the column is retyped to INT, the stored value reads back as integer, so the
            // existing row survives with the new type and the column order stays the same.
            Assert.Equal("integer", SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select typeof(Email) from Person"));
            Assert.Equal("ID,Name,Age,Email", SqliteHelper.GetTableAllField(cs, "Person"));
            // A malformed CREATE statement gives 0 instead of throwing.
            Assert.Equal(0, SqliteHelper.CreateTableCommand(cs, "create table broken ("));
        }

        [Fact]
        public void GetTableCommand_CreatesAWholeSchemaOrOneTableInAnotherDb()
        {
            string source = db.WithPeople("schema.db", null, "ann");
            // Adds a second table, so the whole-schema copy has two tables to reproduce.
            SqliteHelper.CreateTableCommand(source, "create table Other (Text TEXT)");
            string whole = "Data Source=" + db.PathOf("whole.db");
            string one = "Data Source=" + db.PathOf("one.db");

            // The two-argument form recreates every source table in the target, while the form
            // that names a table copies only that table.
            SqliteHelper.GetTableCommand(source, whole);
            SqliteHelper.GetTableCommand(db.PathOf("schema.db"), one, "Other", "");

            Assert.Equal(1, SqliteHelper.ExistsDataBaseTable(whole, "Person"));
            Assert.Equal(1, SqliteHelper.ExistsDataBaseTable(whole, "Other"));
            // Only the structure is copied, so the seeded ann row does not arrive.
            Assert.Equal(0, TempDb.Count(whole, "Person"));
            Assert.Equal(1, SqliteHelper.ExistsDataBaseTable(one, "Other"));
            Assert.Equal(0, SqliteHelper.ExistsDataBaseTable(one, "Person"));
        }

        [Fact]
        public void CopyTable_CopiesRowsFromAPasswordFile_CreatingTheTableWhereMissing()
        {
            // The source is encrypted, and CopyTable receives its password as the last argument.
            db.WithPeople("src.db", "s3cret", "ann", "bob");
            string source = db.PathOf("src.db");
            string target = db.PathOf("dst.db");

            // dst.db has no Person table yet, so the first copy creates it and then inserts both
            // rows.
            SqliteHelper.CopyTable(target, source, "Person", "s3cret");
            Assert.Equal(2, TempDb.Count("Data Source=" + target, "Person"));
            // A second copy appends rather than replaces and returns the number of rows copied,
            // which brings the count to 4.
            Assert.Equal(2, SqliteHelper.CopyTable(target, source, "Person", "s3cret"));
            Assert.Equal(4, TempDb.Count("Data Source=" + target, "Person"));
            // sqlite_sequence, which SQLite keeps for AUTOINCREMENT counters, is not copied and
            // gives 0.
            Assert.Equal(0, SqliteHelper.CopyTable(target, source, "sqlite_sequence", "s3cret"));
        }

        [Fact]
        public void CopyTable_OfChosenFieldsAndRows_CreatesMissingTablesWithTheirDdl()
        {
            db.WithPeople("fields.db", null, "ann", "bob", "cy");
            string source = db.PathOf("fields.db");
            string target = "Data Source=" + db.PathOf("fieldsdst.db");

            // Takes an empty password, a field list and a where clause, followed by the tables to
            // copy. Ages are 20, 21 and 22, so Age>20 picks bob and cy for a total of 2, and
            // sqlite_sequence adds nothing.
            Assert.Equal(2, SqliteHelper.CopyTable(target, source, "", "Name,Age", "Age>20", "Person", "sqlite_sequence"));

            // The missing table is created from the source's full DDL, ID included, even though
            // only Name and Age were copied.
            Assert.Equal(TempDb.PersonDdl, SqliteHelper.GetTableCommandSql(db.PathOf("fieldsdst.db"), null, "Person", ""));
            DataTable copied = SqliteHelper.GetDataSet(target, "select Name from Person order by Name").Tables[0];
            Assert.Equal("bob", copied.Rows[0]["Name"]);
            Assert.Equal("cy", copied.Rows[1]["Name"]);
        }

        [Fact]
        public void CopyTableData_CopiesChosenFieldsAndRows_InAllThreeForms()
        {
            db.WithPeople("data.db", null, "ann", "bob");
            string source = db.PathOf("data.db");
            string withWhere = "Data Source=" + db.PathOf("where.db");
            string plain = "Data Source=" + db.PathOf("plain.db");
            string defaults = "Data Source=" + db.PathOf("defaults.db");

            // Both field lists are Name,Age and the where clause selects bob alone, so one row is
            // copied into a table created with the source DDL.
            Assert.Equal(1, SqliteHelper.CopyTableData(withWhere, source, "Person", "", "Name,Age", "Name,Age", "Name='bob'"));
            Assert.Equal(TempDb.PersonDdl, SqliteHelper.GetTableCommandSql(db.PathOf("where.db"), null, "Person", ""));
            Assert.Equal("bob", SqliteHelper.ExecuteScalar(withWhere, CommandType.Text, "select Name from Person"));

            // This call has no where clause. It creates a target table holding only Name and
            // copies both rows, which the count of 4 after the next call shows.
            SqliteHelper.CopyTableData(plain, source, "Person", "", "", "Name");
            Assert.Equal("Name", SqliteHelper.GetTableAllField(plain, "Person"));
            Assert.Equal(2, SqliteHelper.CopyTableData(plain, source, "Person", "", "Name", "Name"));
            Assert.Equal(4, TempDb.Count(plain, "Person"));

            // The dictionary form writes 99 into Age for every copied row instead of the source
            // value, so both rows match.
            SqliteHelper.CopyTableData(defaults, source, "Person", "", "Name,Age", "", new Dictionary<string, object> { { "Age", 99 } });
            Assert.Equal(2, TempDb.Count(defaults, "Person where Age=99"));
            // The null is cast so the call resolves to the dictionary overload; it copies Name
            // only and still returns 2.
            Assert.Equal(2, SqliteHelper.CopyTableData(defaults, source, "Person", "", "Name", "Name", (Dictionary<string, object>)null));
            // As with CopyTable, sqlite_sequence yields 0.
            Assert.Equal(0, SqliteHelper.CopyTableData(defaults, source, "sqlite_sequence", "", "", "", ""));
        }

        [Fact]
        public void StoreObjects_InsertUpdateSaveAndDeleteByTheirId()
        {
            string cs = db.WithPeople("store.db", null);

            // The name contains a quote, which must come back intact.
            Assert.Equal(1, SqliteHelper.Insert(cs, new Person { Name = "o'neil", Age = 30 }));
            // Reads the row back to get the ID the database assigned.
            Person stored = DataObjectConverter.ChangeDataSetToList<Person>(SqliteHelper.GetDataSet(cs, "Person", ""))[0];
            Assert.Equal("o'neil", stored.Name);

            stored.Age = 31;
            // An empty where clause makes Update match the row by its ID.
            Assert.True(SqliteHelper.Update(cs, stored, ""));
            Assert.True(SqliteHelper.Save(cs, new Person { ID = stored.ID, Name = "kept", Age = 32 }, ""));
            // An ID of -1 makes Save insert, while the existing ID above made it update, so two
            // rows result.
            Assert.True(SqliteHelper.Save(cs, new Person { ID = -1, Name = "new", Age = 1 }, ""));
            Assert.Equal(32, Convert.ToInt32(SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select Age from Person where Name='kept'")));
            Assert.Equal(2, TempDb.Count(cs, "Person"));

            Assert.True(SqliteHelper.Delete(cs, stored, ""));
            // A non-empty where clause takes the place of the ID, so a blank Person is enough to
            // delete the row named new.
            Assert.True(SqliteHelper.Delete(cs, new Person(), "Name='new'"));
            Assert.Equal(0, TempDb.Count(cs, "Person"));
            // A null object inserts nothing and returns 0.
            Assert.Equal(0, SqliteHelper.Insert<Person>(cs, null));
        }

        [Fact]
        public void SqlBuilders_QuoteValues_AndChooseTheirWhere()
        {
            var person = new Person { ID = 4, Name = "a'b", Age = 5 };

            // The table name comes from the type name, and ID is left out of the column lists.
            // Every value is single-quoted, the numeric Age included, and embedded quotes are
            // doubled.
            Assert.Equal("insert into Person (Name,Age)  values ('a''b','5')", SqliteHelper.GetInsertSql(person));
            // Without a where clause, the update targets the ID; a given clause replaces that
            // condition.
            Assert.Equal("update Person set Name='a''b',Age='5'  where ID=4", SqliteHelper.GetUpdateSql(person, ""));
            Assert.Equal("update Person set Name='a''b',Age='5'  where Age=5", SqliteHelper.GetUpdateSql(person, "Age=5"));
            Assert.Equal("delete from Person   where  ID=4", SqliteHelper.GetDeleteSql(person, ""));
            Assert.Equal("delete from Person   where  Age=5", SqliteHelper.GetDeleteSql(person, "Age=5"));
            // With ID 4, Save builds the update statement; with ID -1 it builds the insert.
            Assert.Equal(SqliteHelper.GetUpdateSql(person, ""), SqliteHelper.GetSaveSql(person, ""));
            person.ID = -1;
            Assert.Equal(SqliteHelper.GetInsertSql(person), SqliteHelper.GetSaveSql(person, ""));
            // With ID -1 and no clause, the delete statement carries no where at all.
            Assert.Equal("delete from Person  ", SqliteHelper.GetDeleteSql(person, ""));
            // A where is added only when a clause is given.
            Assert.Equal("select * from Person where Age=5", SqliteHelper.GetSeleteSql(person, "Age=5"));
            Assert.Equal("select * from Person ", SqliteHelper.GetSeleteSql(person, ""));
            // A null object yields an empty string.
            Assert.Equal(string.Empty, SqliteHelper.GetInsertSql<Person>(null));
        }

        [Fact]
        public void GetInsertToSelectSql_CopiesRowsWithinATable_WithChosenValues()
        {
            string cs = db.WithPeople("self.db", null, "ann");
            // Strings are quoted with their inner quote doubled, and numbers are written bare.
            var values = new Dictionary<string, object> { { "Name", "copy'1" }, { "Age", 7 } };

            // ID has no entry in values and does not appear in the result, so the copied row gets
            // a fresh key.
            string sql = SqliteHelper.GetInsertToSelectSql("Person", new ArrayList { "ID", "Name", "Age" }, values, "Name='ann'");

            Assert.Equal("insert into Person(Name,Age) select 'copy''1',7 from Person where Name='ann'", sql);
            // One row matches Name='ann', so one copy is inserted with Age 7.
            Assert.Equal(1, SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, sql));
            Assert.Equal(7, Convert.ToInt32(SqliteHelper.ExecuteScalar(cs, CommandType.Text, "select Age from Person where Name='copy''1'")));
        }

        [Fact]
        public void GetAllTabAndField_MapsTablesToAllTheirColumns_LeavingOutSqliteSequence()
        {
            string cs = db.WithPeople("all.db", null, "ann");
            SqliteHelper.CreateTableCommand(cs, "create table Other (Text TEXT)");

            // sqlite_sequence exists because Person uses AUTOINCREMENT, but it is left out of the
            // result.
            Dictionary<string, ArrayList> all = SqliteHelper.GetAllTabAndField(cs);

            // The keys are sorted so the assertion does not rely on dictionary order.
            Assert.Equal(new[] { "Other", "Person" }, new SortedSet<string>(all.Keys));
            Assert.Equal(new object[] { "ID", "Name", "Age" }, all["Person"].ToArray());
            Assert.Equal(new object[] { "Text" }, all["Other"].ToArray());
        }
    }
}
