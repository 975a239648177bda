/*
 * Runs DataSession against the SQL Server connection named "sqlserver". Each test drops and
 * recreates its table through OpenWithTable, so IDENTITY ids restart at 1 and tests sharing a
 * table name do not see each other's rows. The tests cover row counts, class mapping with NULL
 * columns, and closing the reader when a fetch stops early or its mapper throws. They also cover
 * conversions of the last inserted id, transactions, stored procedures called by bare name, and
 * SqlException reaching the caller.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace MicroDal.Tests
{
    /// <summary>
    /// SqlClientResource against the SQL Server stand-in in stubs/sqlserver
    /// </summary>
    public class SqlServerTests
    {
        /// <summary>
        /// Id is int and Price is decimal to match the int and decimal(10,2) columns.
        /// </summary>
        public class Product
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public decimal Price { get; set; }
        }

        /// <summary>
        /// The table name is joined into the SQL text because a table name cannot be a bound
        /// parameter, and callers pass fixed names.
        /// </summary>
        private static DataSession OpenWithTable(string table)
        {
            var db = new DataSession("sqlserver");
            db.Execute("DROP TABLE IF EXISTS " + table);
            db.Execute("CREATE TABLE " + table + " (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(50), Price decimal(10,2))");
            return db;
        }

        private static DataSession OpenWithProducts(string table)
        {
            var db = OpenWithTable(table);
            // Tea gets id 1 and price 2.5, and Cake gets id 2 and a NULL price.
            db.Execute("INSERT INTO " + table + " (Name, Price) VALUES (@name, @price)", "Tea", 2.5m);
            db.Execute("INSERT INTO " + table + " (Name, Price) VALUES (@name, @price)", "Cake", null);
            return db;
        }

        [Fact]
        public void ExecuteWithParametersReturnsRowsAffected()
        {
            using (var db = OpenWithProducts("Product"))
            {
                Assert.Equal(1, db.Execute("INSERT INTO Product (Name, Price) VALUES (@name, @price)", "Bun", 1));
                // A NULL price (Cake) or the name Bun matches two rows, with 3m bound to @price
                // and "Bun" to @name.
                Assert.Equal(2, db.Execute("UPDATE Product SET Price = @price WHERE Price IS NULL OR Name = @name", 3m, "Bun"));
                Assert.Equal(1, db.Execute("DELETE FROM Product WHERE Name = @name", "Bun"));
            }
        }

        [Fact]
        public void FetchMapsRowsIntoClass()
        {
            using (var db = OpenWithProducts("Product"))
            {
                var products = db.Fetch<Product>("SELECT Id, Name, Price FROM Product ORDER BY Id").ToList();

                Assert.Equal(new[] { 1, 2 }, products.Select(p => p.Id));
                Assert.Equal(new[] { "Tea", "Cake" }, products.Select(p => p.Name));
                // Cake's NULL Price maps to 0m.
                Assert.Equal(new[] { 2.5m, 0m }, products.Select(p => p.Price));
            }
        }

        [Fact]
        public void ReaderIsClosedWhenFetchStopsEarlyOrMapperThrows()
        {
            using (var db = OpenWithProducts("Shelf"))
            {
                // First stops reading after one row. Without multiple active result sets,
                // SqlClient allows one open reader per connection, so the following FetchScalar
                // fails if that reader stays open.
                Assert.Equal("Tea", db.Fetch("SELECT Name FROM Shelf ORDER BY Id", r => r.GetString(0)).First());
                Assert.Equal(2, db.FetchScalar<int>("SELECT COUNT(*) FROM Shelf"));

                // Product needs Name and Price columns that the query lacks, so the mapper throws
                // IndexOutOfRangeException. The next count checks that the reader was closed
                // anyway.
                Assert.Throws<IndexOutOfRangeException>(() => db.Fetch<Product>("SELECT Id FROM Shelf").ToList());
                Assert.Equal(2, db.FetchScalar<int>("SELECT COUNT(*) FROM Shelf"));

                Assert.Throws<IndexOutOfRangeException>(() => db.FetchOne<Product>("SELECT Id FROM Shelf"));
                Assert.Equal(2, db.FetchScalar<int>("SELECT COUNT(*) FROM Shelf"));
            }
        }

        [Fact]
        public void FetchScalarCountsRows()
        {
            using (var db = OpenWithProducts("Product"))
            {
                // Only Tea's 2.5 exceeds 1, and Cake's NULL price fails the comparison, so the
                // count is 1.
                Assert.Equal(1, db.FetchScalar<int>("SELECT COUNT(*) FROM Product WHERE Price > @price", 1));
            }
        }

        [Fact]
        public void LastInsertedId()
        {
            using (var db = OpenWithTable("Identified"))
            {
                db.Execute("INSERT INTO Identified (Name) VALUES (@name)", "one");
                db.Execute("INSERT INTO Identified (Name) VALUES (@name)", "two");

                // The same id, 2, converts to int, long, short, byte and decimal as requested.
                Assert.Equal(2, db.GetLastInsertedId<int>());
                Assert.Equal(2L, db.GetLastInsertedId<long>());
                Assert.Equal((short)2, db.GetLastInsertedId<short>());
                Assert.Equal((byte)2, db.GetLastInsertedId<byte>());
                Assert.Equal(2m, db.GetLastInsertedId<decimal>());
            }
        }

        [Fact]
        public void TransactionCommittedAndDisposedUncommitted()
        {
            using (var db = OpenWithTable("Ledger"))
            {
                using (var tx = db.GetTransaction())
                {
                    db.Execute("INSERT INTO Ledger (Name) VALUES (@name)", "kept");
                    tx.Commit();
                }
                // Disposed without Commit, so "dropped" is rolled back.
                using (db.GetTransaction())
                {
                    db.Execute("INSERT INTO Ledger (Name) VALUES (@name)", "dropped");
                }

                Assert.Equal(new[] { "kept" }, db.Fetch("SELECT Name FROM Ledger", r => r.GetString(0)));
            }
        }

        [Fact]
        public void StoredProcedureByName()
        {
            using (var db = OpenWithProducts("Stock"))
            {
                db.Execute("CREATE PROCEDURE StockByName @name nvarchar(50) AS SELECT Id, Name, Price FROM Stock WHERE Name = @name");

                // A bare procedure name with a SqlParameter runs the procedure, and Single checks
                // that exactly one row, Tea, comes back.
                var found = db.Fetch<Product>("StockByName", new SqlParameter("@name", "Tea")).Single();
                Assert.Equal(2.5m, found.Price);
            }
        }

        [Fact]
        public void FailingStatementsRaiseSqlException()
        {
            using (var db = new DataSession("sqlserver"))
            {
                // The provider's SqlException reaches the caller unwrapped, with the server's
                // message naming the missing table.
                var error = Assert.Throws<SqlException>(() => db.Execute("INSERT INTO NoSuchTable (Name) VALUES (@name)", "x"));
                Assert.Contains("NoSuchTable", error.Message);
                // A bare name with no such procedure also fails with SqlException.
                Assert.Throws<SqlException>(() => db.FetchScalar<int>("NoSuchProcedure"));
            }
        }
    }
}
