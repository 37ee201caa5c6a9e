/*
 * Checks IDataReaderEntityBuilder<T> against readers over a SQLite Person table. The tests cover
 * one entity per row with database NULLs kept, and a builder made from a reader before its first
 * Read. They also cover values going into nullable or wider properties, and the reader being
 * closed even when a value cannot be assigned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TaldeRa.BaseCommon.Data;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class IDataReaderEntityBuilderTests
    {
        /// <summary>
        /// ID as long? and Age as long check that column values fit nullable and wider property
        /// types.
        /// </summary>
        public class WidePerson
        {
            public long? ID { get; set; }
            public long Age { get; set; }
        }

        public class WrongPerson
        {
            /// <summary>
            /// An int Name receives a text column, which must make the mapping throw.
            /// </summary>
            public int Name { get; set; }
        }

        [Fact]
        public void ReaderToEntity_BuildsOneEntityARow_AndClosesTheReader()
        {
            using (var db = new TempDb())
            {
                string cs = db.WithPeople("reader.db", null, "ann", "bob");
                // Makes bob's Name a database NULL so the second entity shows how NULL maps.
                SqliteHelper.ExecuteNonQuery(cs, CommandType.Text, "update Person set Name=null where Name='bob'");
                // Ordering by ID fixes which person sits at each index.
                IDataReader reader = SqliteHelper.GetIDataReader(cs, "select * from Person order by ID");

                List<Person> people = IDataReaderEntityBuilder<Person>.ReaderToEntity<Person>(reader);

                Assert.Equal(2, people.Count);
                Assert.Equal("ann", people[0].Name);
                Assert.Equal(20, people[0].Age);
                Assert.Equal(2L, people[1].ID);
                Assert.Null(people[1].Name);
                // ReaderToEntity closes the reader it was given, so the test needs no using.
                Assert.True(reader.IsClosed);
            }
        }

        [Fact]
        public void CreateBuilderByProPerty_BuildsFromTheCurrentRecord()
        {
            using (var db = new TempDb())
            {
                string cs = db.WithPeople("build.db", null, "ann");
                using (IDataReader reader = SqliteHelper.GetIDataReader(cs, "Person", ""))
                {
                    // The builder is made from the reader's columns before any Read; Build then
                    // maps whichever record the reader is on.
                    var builder = IDataReaderEntityBuilder<Person>.CreateBuilderByProPerty(reader);
                    Assert.True(reader.Read());
                    Assert.Equal("ann", builder.Build(reader).Name);
                }
            }
        }

        [Fact]
        public void ReaderToEntity_FillsNullableOrWiderProperties_AndThrowsForAValueAPropertyCannotTake()
        {
            using (var db = new TempDb())
            {
                string cs = db.WithPeople("wide.db", null, "ann");

                List<WidePerson> people = IDataReaderEntityBuilder<WidePerson>.ReaderToEntity<WidePerson>(SqliteHelper.GetIDataReader(cs, "select ID, Age from Person"));

                Assert.Equal(1L, people[0].ID);
                Assert.Equal(20L, people[0].Age);

                IDataReader reader = SqliteHelper.GetIDataReader(cs, "select Name from Person");
                Assert.ThrowsAny<Exception>(() => IDataReaderEntityBuilder<WrongPerson>.ReaderToEntity<WrongPerson>(reader));
                // The reader is closed even though the mapping threw.
                Assert.True(reader.IsClosed);
            }
        }
    }
}
