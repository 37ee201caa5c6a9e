/*
 * Checks DataObjectConverter in both directions. One direction fills class instances from a
 * DataRow, DataTable or DataSet by matching column names to public properties and fields. The
 * other turns objects into DataTables and name/value dictionaries. Further tests cover deep
 * cloning, SetEntryValue and the table/column maps read from a SQLite file. Item mixes properties
 * and public fields so each test can tell which kind a method touches, and database tests build
 * their file through TempDb and dispose it when done.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.IO;
using TaldeRa.BaseCommon.Data;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class DataObjectConverterTests
    {
        [Serializable]
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
            public DateTime Created { get; set; }
            /// <summary>
            /// Tags is the only reference-type collection member, so the Clone test can tell a deep
            /// copy from a shared list.
            /// </summary>
            public List<string> Tags { get; set; }
            /// <summary>
            /// Score and Flag are public fields, not properties; tests use them to see which
            /// methods read or write fields.
            /// </summary>
            public int Score;
            public bool Flag;
        }

        /// <summary>
        /// Column names differ in case from the members (ID, name), and Active and Flag hold the
        /// integers 1 and 0. Reading this table therefore exercises case-insensitive matching and
        /// 0/1-to-bool conversion, and the second row's Name is DBNull.
        /// </summary>
        private static DataTable ItemTable()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("Active", typeof(long));
            table.Columns.Add("Score", typeof(int));
            table.Columns.Add("Flag", typeof(int));
            table.Rows.Add(7, "seven", 1L, 70, 1);
            table.Rows.Add(8, DBNull.Value, 0L, 80, 0);
            return table;
        }

        [Fact]
        public void FillDataRowToObject_MatchesColumnsIgnoringCase_AndSkipsDbNull()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            // Unknown matches no member of Item and must be skipped without error.
            table.Columns.Add("Unknown", typeof(string));
            table.Rows.Add(5, DBNull.Value, "u");

            var item = (Item)DataObjectConverter.FillDataRowToObject(table.Rows[0], typeof(Item));
            Assert.Equal(5, item.Id);
            Assert.Null(item.Name);

            table.Rows[0]["NAME"] = "five";
            // Fills only the one given column into the already built item, leaving its other
            // members as they are.
            DataObjectConverter.FillDataRowValueToOjbect(table.Rows[0], table.Columns["NAME"], item);
            Assert.Equal("five", item.Name);
            // A null row yields null here, whereas ChangeDataRowToEntry with a null row returns a
            // default instance.
            Assert.Null(DataObjectConverter.FillDataRowToObject(null, typeof(Item)));
        }

        [Fact]
        public void ChangeRowsTablesAndSets_FillPropertiesAndFields_WithZeroOneAsBool()
        {
            DataTable table = ItemTable();

            Item first = DataObjectConverter.ChangeDataRowToEntry<Item>(table.Rows[0]);
            Assert.Equal(7, first.Id);
            Assert.Equal("seven", first.Name);
            // Active arrives as the long 1 and the field Flag as the int 1; both must come out
            // true.
            Assert.True(first.Active);
            Assert.Equal(70, first.Score);
            Assert.True(first.Flag);

            List<Item> list = DataObjectConverter.ChangeDataTableToList<Item>(table);
            Assert.Equal(new[] { 7, 8 }, list.ConvertAll(i => i.Id));
            Assert.Null(list[1].Name);
            Assert.False(list[1].Active);

            var set = new DataSet();
            set.Tables.Add(table);
            // A DataSet holding this one table gives the same two items.
            Assert.Equal(2, DataObjectConverter.ChangeDataSetToList<Item>(set).Count);
        }

        [Fact]
        public void ChangeTablesAndSets_GiveNullForNullTableOrEmptySet()
        {
            Assert.Null(DataObjectConverter.ChangeDataTableToList<Item>(null));
            Assert.Null(DataObjectConverter.ChangeDataSetToList<Item>(new DataSet()));
            // Unlike the table and set versions, a null row gives a new Item with its default Id
            // 0, not null.
            Assert.Equal(0, DataObjectConverter.ChangeDataRowToEntry<Item>(null).Id);
        }

        [Fact]
        public void Clone_CopiesTheWholeGraph_AndTypedCloneResetsIdUnlessKept()
        {
            var item = new Item { Id = 3, Name = "n", Tags = new List<string> { "a" } };

            var copy = (Item)DataObjectConverter.Clone(item);
            Assert.NotSame(item.Tags, copy.Tags);
            Assert.Equal("a", copy.Tags[0]);
            Assert.Equal(3, copy.Id);

            // False makes the copy's Id -1 while Name and a deep-copied Tags carry over; true
            // keeps the Id of 3, and the source item stays unchanged either way.
            Item fresh = DataObjectConverter.Clone(item, false);
            Assert.Equal(-1, fresh.Id);
            Assert.Equal("n", fresh.Name);
            Assert.NotSame(item.Tags, fresh.Tags);

            Assert.Equal(3, DataObjectConverter.Clone(item, true).Id);
            Assert.Equal(3, item.Id);
        }

        [Fact]
        public void ToDataTable_MakesOneColumnAPropertyAndOneRowAnItem_BoolAsInt()
        {
            var list = new List<Item> { new Item { Id = 1, Name = "a", Active = true }, new Item { Id = 2, Name = "b" } };

            DataTable table = DataObjectConverter.ToDataTable(list);

            Assert.Equal(2, table.Rows.Count);
            // A bool property becomes an int column: true is stored as 1, and the second item's
            // unset Active as 0.
            Assert.Equal(typeof(int), table.Columns["Active"].DataType);
            Assert.Equal(1, table.Rows[0]["Active"]);
            Assert.Equal(0, table.Rows[1]["Active"]);
            Assert.Equal("b", table.Rows[1]["Name"]);
            // An empty list and a null list both give null rather than an empty table.
            Assert.Null(DataObjectConverter.ToDataTable(new List<Item>()));
            Assert.Null(DataObjectConverter.ToDataTable<Item>(null));
        }

        [Fact]
        public void GetPropertiesAndFields_GiveBoolAsZeroOne_DatesFormatted_MinAndMaxAsNull()
        {
            var item = new Item { Id = 1, Active = true, Created = new DateTime(2020, 3, 5, 14, 7, 9, 42), Flag = true, Score = 4 };

            Dictionary<string, object> props = DataObjectConverter.GetProperties(item);
            Assert.Equal(1, props["Active"]);
            // Dates come out as text in yyyy-MM-dd HH:mm:ss.fff form, so 42 ms gives the .042
            // ending.
            Assert.Equal("2020-03-05 14:07:09.042", props["Created"]);
            // GetProperties reads properties only, so the Score field is absent;
            // GetPropertiesAndFileds below adds fields.
            Assert.False(props.ContainsKey("Score"));

            item.Created = DateTime.MinValue;
            Dictionary<string, object> all = DataObjectConverter.GetPropertiesAndFileds(item);
            // DateTime.MinValue, and MaxValue further down, turn into the string 'null', not a
            // null reference.
            Assert.Equal("null", all["Created"]);
            Assert.Equal(1, all["Flag"]);
            Assert.Equal(4, all["Score"]);

            item.Created = DateTime.MaxValue;
            Assert.Equal("null", DataObjectConverter.GetProperties(item)["Created"]);
            // A null object gives an empty dictionary, not null.
            Assert.Empty(DataObjectConverter.GetProperties<Item>(null));
        }

        [Fact]
        public void SetEntryValue_ConvertsEachMatchingPropertyToItsType_AndSetsEachMatchingField()
        {
            var item = new Item();
            // Id is given as the string "12" and must be converted to int; the fields Score and
            // Flag get values already of their type.
            var values = new Dictionary<string, object> { { "Id", "12" }, { "Name", "twelve" }, { "Score", 5 }, { "Flag", true } };

            DataObjectConverter.SetEntryValue(ref item, values);

            Assert.Equal(12, item.Id);
            Assert.Equal("twelve", item.Name);
            Assert.Equal(5, item.Score);
            Assert.True(item.Flag);

            var person = new Person();
            // 5000000000 exceeds the int range, so this passes only if the string is converted to
            // Person's long ID type.
            DataObjectConverter.SetEntryValue(ref person, new Dictionary<string, object> { { "ID", "5000000000" } });
            Assert.Equal(5000000000L, person.ID);
        }
   
        [Fact]
        public void TableAndFieldMaps_OfADb_ListColumnsWithOrWithoutId_LeavingOutSqliteSequence()
        {
            using (var db = new TempDb())
            {
                // Creates a database with a Person table (ID, Name, Age) holding one row and
                // returns its connection string; Other is added without an ID column.
                string cs = db.WithPeople("maps.db", null, "ann");
                SqliteHelper.CreateTableCommand(cs, "create table Other(Text TEXT,Num INT)");

                Dictionary<string, ArrayList> arr = DataObjectConverter.GetArrTabAndField(cs);
                // Two entries, Person and Other; SQLite's internal sqlite_sequence table is left
                // out.
                Assert.Equal(2, arr.Count);
                // The maps without All drop ID from Person while the All versions keep it; Other,
                // having no ID, lists the same columns in both.
                Assert.Equal(new object[] { "Name", "Age" }, arr["Person"].ToArray());
                Assert.Equal(new object[] { "ID", "Name", "Age" }, DataObjectConverter.GetArrTabAndAllField(cs)["Person"].ToArray());
                Assert.Equal(new object[] { "Text", "Num" }, DataObjectConverter.GetArrTabAndAllField(cs)["Other"].ToArray());

                // The string maps hold the same columns joined by commas without spaces.
                Dictionary<string, string> str = DataObjectConverter.GetStrTabAndField(cs);
                Assert.Equal("Name,Age", str["Person"]);
                Assert.False(str.ContainsKey("sqlite_sequence"));
                Assert.Equal("ID,Name,Age", DataObjectConverter.GetStrTabAndAllField(cs)["Person"]);
                // Table keys come back in creation order.
                Assert.Equal(new[] { "Person", "Other" }, new List<string>(DataObjectConverter.GetDataBaseTables(cs).Keys));
            }
        }

        [Fact]
        public void TableAndFieldMaps_OfAFileThatIsNoDatabase_AreNull()
        {
            using (var db = new TempDb())
            {
                // 4096 bytes of plain text under a .db name; reading its schema must give null
                // instead of throwing.
                File.WriteAllText(db.PathOf("text.db"), new string('x', 4096));

                Assert.Null(DataObjectConverter.GetArrTabAndField("Data Source=" + db.PathOf("text.db")));
            }
        }
    }
}
