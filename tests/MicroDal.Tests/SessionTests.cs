/*
 * Covers DataSession behavior that does not depend on one database: a single open transaction at a
 * time, caller-set mappers, and the DbResourceCall and DataReturned events. It also covers
 * tracing, the per-thread Current session and its override, argument and disposal checks, and the
 * "testing" connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace MicroDal.Tests
{
    public class SessionTests
    {
        public class Tagged
        {
            public string Label { get; set; }
        }

        /// <summary>
        /// Returns an open session with an empty Item table, and the caller disposes it.
        /// </summary>
        private static DataSession OpenWithTable()
        {
            var db = new DataSession("sqlite");
            db.Execute("CREATE TABLE Item (Id INTEGER PRIMARY KEY, Name TEXT)");
            return db;
        }

        [Fact]
        public void TransactionsCommitRollbackAndDispose()
        {
            using (var db = OpenWithTable())
            {
                Assert.False(db.HasOpenTransaction);
                using (var tx = db.GetTransaction())
                {
                    Assert.True(db.HasOpenTransaction);
                    // A second GetTransaction while one is still open throws
                    // InvalidOperationException.
                    Assert.Throws<InvalidOperationException>(() => db.GetTransaction());
                    db.Execute("INSERT INTO Item (Name) VALUES (@name)", "kept");
                    tx.Commit();
                }
                Assert.False(db.HasOpenTransaction);

                using (var tx = db.GetTransaction())
                {
                    db.Execute("INSERT INTO Item (Name) VALUES (@name)", "rolled back");
                    tx.Rollback();
                }
                // Disposing a transaction without Commit rolls it back, so only "kept" remains at
                // the end.
                using (db.GetTransaction())
                {
                    db.Execute("INSERT INTO Item (Name) VALUES (@name)", "never committed");
                }

                Assert.Equal(new[] { "kept" }, db.Fetch("SELECT Name FROM Item", r => r.GetString(0)));
            }
        }

        [Fact]
        public void SetMapperIsUsedByLaterFetches()
        {
            using (var db = new DataSession("sqlite"))
            {
                // The mapper set here replaces the default mapping for Tagged in later Fetch and
                // FetchOne calls.
                db.SetMapper<Tagged>(r => new Tagged { Label = "#" + r.GetString(0) });

                Assert.Equal("#x", db.Fetch<Tagged>("SELECT 'x'").Single().Label);
                Assert.Equal("#y", db.FetchOne<Tagged>("SELECT 'y'").Label);
            }
        }

        [Fact]
        public void EventsCarryCallsAndReturnedData()
        {
            using (var db = OpenWithTable())
            {
                var calls = new List<DbResourceCallEventArgs>();
                var returned = new List<object>();
                db.DbResourceCall += (s, e) => calls.Add(e);
                db.DataReturned += (s, e) => returned.Add(e.Data);

                // DbResourceCall fires once per call: the two inserts are calls 0 and 1, the Fetch
                // is call 2 and the scalar is call 3. DataReturned receives each Execute's row
                // count (1, 1), each fetched row ("a", "b") and the scalar (2L).
                db.Execute("INSERT INTO Item (Name) VALUES (@name)", "a");
                db.Execute("INSERT INTO Item (Name) VALUES (@name)", "b");
                var names = db.Fetch("SELECT Name FROM Item ORDER BY Id", r => r.GetString(0)).ToList();
                var count = db.FetchScalar<long>("SELECT COUNT(*) FROM Item WHERE Name <> @name", "z");

                Assert.Equal("INSERT INTO Item (Name) VALUES (@name)", calls[0].SqlQuery);
                Assert.Equal(new object[] { "b" }, calls[1].Parameters);
                Assert.Equal(new object[] { "z" }, calls[3].Parameters);
                Assert.Equal(new object[] { 1, 1, "a", "b", 2L }, returned);
            }
        }

        [Fact]
        public void TraceSourceReceivesSqlAndValues()
        {
            using (var db = new DataSession("sqlite"))
            {
                // The registered listener should record both the SQL text and the bound value.
                db.FetchScalar<string>("SELECT @traced", "traced value 42");
            }

            // The same lock guards the static list that the listener fills.
            lock (RecordingTraceListener.Lines)
            {
                Assert.Contains("SELECT @traced", RecordingTraceListener.Lines);
                Assert.Contains("traced value 42", RecordingTraceListener.Lines);
            }
        }

        [Fact]
        public void CurrentIsOneSessionPerThreadFromConfig()
        {
            var current = DataSession.Current;
            // Repeated reads of Current on one thread return the same session, and a new thread
            // gets its own.
            Assert.Same(current, DataSession.Current);
            Assert.Equal(3L, current.FetchScalar<long>("SELECT 1 + 2"));

            DataSession other = null;
            var thread = new Thread(() => other = DataSession.Current);
            thread.Start();
            thread.Join();
            Assert.NotSame(current, other);

            // Once the current session is disposed, the next read of Current creates a fresh
            // session that is not disposed.
            current.Dispose();
            var renewed = DataSession.Current;
            Assert.NotSame(current, renewed);
            Assert.False(renewed.IsDisposed);

            using (var overriding = new DataSession("sqlite"))
            {
                // The override replaces what Current returns. Passing null in finally restores the
                // thread's own session, renewed, even if the check fails.
                DataSession.OverrideSessionStorrage(overriding);
                try
                {
                    Assert.Same(overriding, DataSession.Current);
                }
                finally
                {
                    DataSession.OverrideSessionStorrage(null);
                }
            }
            Assert.Same(renewed, DataSession.Current);
        }

        [Fact]
        public void DisposedSessionAndBadArgumentsThrow()
        {
            var db = new DataSession("sqlite");
            // Empty or null SQL throws ArgumentException, and a null map throws
            // ArgumentNullException.
            Assert.Throws<ArgumentException>(() => db.Execute(""));
            Assert.Throws<ArgumentException>(() => db.FetchScalar<long>(null));
            Assert.Throws<ArgumentNullException>(() => db.Fetch<string>("SELECT 1", null));
            Assert.Throws<ArgumentNullException>(() => db.FetchOne<string>("SELECT 1", null));

            // After Dispose, each data method and GetTransaction throws ObjectDisposedException.
            db.Dispose();
            Assert.True(db.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => db.Execute("SELECT 1"));
            Assert.Throws<ObjectDisposedException>(() => db.Fetch("SELECT 1"));
            Assert.Throws<ObjectDisposedException>(() => db.FetchOne("SELECT 1"));
            Assert.Throws<ObjectDisposedException>(() => db.FetchScalar<long>("SELECT 1"));
            Assert.Throws<ObjectDisposedException>(() => db.GetLastInsertedId<long>());
            Assert.Throws<ObjectDisposedException>(() => db.GetTransaction());
        }

        [Fact]
        public void TestingProviderTouchesNoDatabase()
        {
            // The "testing" connection answers without any table existing. Execute gives -1, and
            // queries give no rows, null or 0. Transactions commit and roll back, leaving none
            // open.
            using (var db = new DataSession("testing"))
            {
                Assert.Equal(-1, db.Execute("DELETE FROM Anything"));
                Assert.Empty(db.Fetch("SELECT * FROM Anything"));
                Assert.Null(db.FetchOne<Tagged>("SELECT * FROM Anything"));
                Assert.Equal(0, db.FetchScalar<int>("SELECT COUNT(*) FROM Anything"));
                Assert.Equal(0, db.GetLastInsertedId<int>());

                using (var tx = db.GetTransaction())
                    tx.Commit();
                using (var tx = db.GetTransaction())
                    tx.Rollback();
                Assert.False(db.HasOpenTransaction);
            }
        }
    }
}
