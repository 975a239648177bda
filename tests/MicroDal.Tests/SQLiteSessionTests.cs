/*
 * Runs DataSession against SQLite, opened by configured connection name, by connection string plus
 * provider name, or on a caller-built SQLiteResource. The tests execute statements, bind values
 * and read scalars and the last inserted id. They also map rows into classes, constructor-only
 * structs, dynamic objects or caller maps. Most tests seed a Person table through OpenWithPeople
 * and dispose the session with using.
 */
using System;
using System.Configuration;
using System.Data.SQLite;
using System.Linq;
using MicroDal.Providers;
using Xunit;

namespace MicroDal.Tests
{
    public class SQLiteSessionTests
    {
        public class Person
        {
            public long Id { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Age is long because SQLite returns INTEGER columns as Int64.
            /// </summary>
            public long Age { get; set; }
        }

        /// <summary>
        /// It has no setters, so the mapping fills it through its constructor, whose parameters id
        /// and name match the selected columns.
        /// </summary>
        public struct PersonRow
        {
            public PersonRow(long id, string name)
            {
                Id = id;
                Name = name;
            }

            public long Id { get; }
            public string Name { get; }
        }

        /// <summary>
        /// INTEGER PRIMARY KEY gives Ada Id 1 and Linus Id 2, and Linus gets a null Age that later
        /// tests expect to read as 0. The caller owns and disposes the returned session.
        /// </summary>
        private static DataSession OpenWithPeople()
        {
            var db = new DataSession("sqlite");
            db.Execute("CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT, Age INTEGER)");
            db.Execute("INSERT INTO Person (Name, Age) VALUES (@name, @age)", "Ada", 36);
            db.Execute("INSERT INTO Person (Name, Age) VALUES (@name, @age)", "Linus", null);
            return db;
        }

        [Fact]
        public void SessionByConnectionNameInsertsAndFetches()
        {
            using (var db = new DataSession("sqlite"))
            {
                db.Execute("CREATE TABLE Person (Id INTEGER PRIMARY KEY, Name TEXT)");
                db.Execute("INSERT INTO Person (Name) VALUES (@name)", "Ada");
                db.Execute("INSERT INTO Person (Name) VALUES (@name)", "Linus");

                // 0 AS Age gives the Age property a column to read, since this table has none.
                var people = db.Fetch<Person>("SELECT Id, Name, 0 AS Age FROM Person ORDER BY Id").ToList();

                Assert.Equal(new[] { "Ada", "Linus" }, people.Select(p => p.Name));
                Assert.Equal(new[] { 1L, 2L }, people.Select(p => p.Id));
            }
        }

        [Fact]
        public void ConnectionNameErrors()
        {
            // The test expects ArgumentException for "nosuchconnection" and
            // ConfigurationErrorsException for "noprovider".
            Assert.Throws<ArgumentException>(() => new DataSession("nosuchconnection"));
            Assert.Throws<ConfigurationErrorsException>(() => new DataSession("noprovider"));
        }

        /// <summary>
        /// Both the full provider name and the short form open a working session.
        /// </summary>
        [Theory]
        [InlineData("System.Data.SQLite")]
        [InlineData("SQLite")]
        public void SessionByConnectionStringAndProviderName(string providerName)
        {
            using (var db = new DataSession("Data Source=:memory:", providerName))
            {
                Assert.Equal(3L, db.FetchScalar<long>("SELECT 1 + 2"));
            }
        }

        [Fact]
        public void UnknownProviderNameIsNotSupported()
        {
            // A provider name that no resource serves throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => new DataSession("Data Source=:memory:", "Acme.Data.NoSuchDb"));
        }

        [Fact]
        public void SessionOnCallersResource()
        {
            using (var db = new DataSession(new SQLiteResource("Data Source=:memory:")))
            {
                Assert.Equal("ok", db.FetchScalar<string>("SELECT 'ok'"));
            }
        }

        [Fact]
        public void FetchMapsClassPropertiesAndStructConstructor()
        {
            using (var db = OpenWithPeople())
            {
                var people = db.Fetch<Person>("SELECT Id, Name, Age FROM Person ORDER BY Id").ToList();
                Assert.Equal("Ada", people[0].Name);
                Assert.Equal(36L, people[0].Age);
                // The null Age of Linus maps to 0.
                Assert.Equal(0L, people[1].Age);

                var rows = db.Fetch<PersonRow>("SELECT Id, Name FROM Person ORDER BY Id").ToList();
                Assert.Equal(new[] { 1L, 2L }, rows.Select(r => r.Id));
                Assert.Equal(new[] { "Ada", "Linus" }, rows.Select(r => r.Name));
            }
        }

        [Fact]
        public void FetchDynamicRows()
        {
            using (var db = OpenWithPeople())
            {
                // Column lookups on a dynamic row ignore case, so ID finds Id. A column that is
                // absent reads as "n/a" and does not throw.
                var rows = db.Fetch("SELECT Id, Name FROM Person ORDER BY Id").Cast<dynamic>().ToList();
                Assert.Equal(2, rows.Count);
                Assert.Equal("Linus", (string)rows[1].Name);
                Assert.Equal(2L, (long)rows[1].ID);
                Assert.Equal("n/a", (string)rows[0].Nickname);

                // Both columns are named Id, and the value 1 is p.Id, so the first column with a
                // given name wins.
                dynamic joined = db.FetchOne("SELECT p.Id, q.Id FROM Person p JOIN Person q ON q.Id = p.Id + 1");
                Assert.Equal(1L, (long)joined.Id);
            }
        }

        [Fact]
        public void FetchWithOwnMapAndFetchOneForms()
        {
            using (var db = OpenWithPeople())
            {
                // The map receives the reader for each row, and 0 binds to @id so both rows pass
                // the filter.
                var names = db.Fetch("SELECT Name FROM Person WHERE Id > @id ORDER BY Id", r => r.GetString(0).ToUpper(), 0).ToList();
                Assert.Equal(new[] { "ADA", "LINUS" }, names);

                dynamic first = db.FetchOne("SELECT Name FROM Person ORDER BY Id");
                Assert.Equal("Ada", (string)first.Name);
                Assert.Equal("Linus", db.FetchOne<Person>("SELECT Id, Name, 0 AS Age FROM Person WHERE Id = @id", 2).Name);
                Assert.Equal(36L, db.FetchOne("SELECT Age FROM Person WHERE Id = @id", r => r.GetInt64(0), 1));

                // With no matching row, the dynamic and class forms give null and the map form
                // gives default(long), which is 0.
                Assert.Null(db.FetchOne("SELECT Name FROM Person WHERE Id = @id", 9));
                Assert.Null(db.FetchOne<Person>("SELECT Id, Name, Age FROM Person WHERE Id = @id", 9));
                Assert.Equal(0L, db.FetchOne("SELECT Age FROM Person WHERE Id = @id", r => r.GetInt64(0), 9));
            }
        }

        [Fact]
        public void ExecuteReturnsRowsAffected()
        {
            using (var db = OpenWithPeople())
            {
                Assert.Equal(1, db.Execute("INSERT INTO Person (Name, Age) VALUES (@name, @age)", "Grace", 85));
                // After Grace is added, Ada and Grace have non-null ages, so two rows update while
                // Linus stays null. The delete then removes all three rows.
                Assert.Equal(2, db.Execute("UPDATE Person SET Age = @age WHERE Age IS NOT NULL", 40));
                Assert.Equal(3, db.Execute("DELETE FROM Person"));
            }
        }

        [Fact]
        public void ValuesBindToPlaceholdersInOrder()
        {
            using (var db = OpenWithPeople())
            {
                // Values follow the placeholders in the order they appear in the SQL, not column
                // order, so 7 goes to @age and "Seven" to @name.
                db.Execute("INSERT INTO Person (Age, Name) VALUES (@age, @name)", 7, "Seven");
                Assert.Equal(7L, db.FetchScalar<long>("SELECT Age FROM Person WHERE Name = @name", "Seven"));

                // A single null argument binds as one null value, so Name becomes NULL for Id 1.
                db.Execute("UPDATE Person SET Name = @name WHERE Id = 1", null);
                Assert.Equal(1L, db.FetchScalar<long>("SELECT COUNT(*) FROM Person WHERE Name IS NULL"));

                var parameter = new SQLiteParameter("@name", "Param");
                // A passed SQLiteParameter binds under its own name, @name, and the plain value 2
                // fills the remaining @id.
                Assert.Equal(1, db.Execute("UPDATE Person SET Name = @name WHERE Id = @id", parameter, 2));
                Assert.Equal("Param", db.FetchScalar<string>("SELECT Name FROM Person WHERE Id = 2"));

                // The test expects InvalidOperationException when a passed parameter's name, here
                // @other, matches no placeholder.
                Assert.Throws<InvalidOperationException>(() =>
                    db.Execute("UPDATE Person SET Name = @name WHERE Id = @id", new SQLiteParameter("@other", "x"), 2));
            }
        }

        [Fact]
        public void ScalarsAndLastInsertedId()
        {
            using (var db = OpenWithPeople())
            {
                Assert.Equal(2L, db.FetchScalar<long>("SELECT COUNT(*) FROM Person"));
                // A NULL Age comes back as 0 for a value type, while SELECT NULL gives null for
                // string.
                Assert.Equal(0L, db.FetchScalar<long>("SELECT Age FROM Person WHERE Name = @name", "Linus"));
                Assert.Null(db.FetchScalar<string>("SELECT NULL"));

                db.Execute("INSERT INTO Person (Name) VALUES (@name)", "Grace");
                // Grace is the third row, so the last inserted id is 3.
                Assert.Equal(3L, db.GetLastInsertedId<long>());
            }
        }
    }
}
