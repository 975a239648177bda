/*
 * Creates a Book table through a DataSession, inserts two rows, and reads them back as typed Book
 * objects, as dynamic rows and as a scalar count, printing each result.
 */
using System;

namespace MicroDal.Example
{
    /// <summary>
    /// Runs MicroDal on the SQLite connection "example" of App.config
    /// </summary>
    internal class Program
    {
        public class Book
        {
            public long Id { get; set; }
            public string Title { get; set; }
            public long Year { get; set; }
        }

        private static void Main()
        {
            using (var db = new DataSession("example"))
            {
                // There is no IF NOT EXISTS, so this relies on the database having no Book table
                // yet.
                db.Execute("CREATE TABLE Book (Id INTEGER PRIMARY KEY, Title TEXT, Year INTEGER)");
                // The two values after the SQL follow the order of @title and @year.
                db.Execute("INSERT INTO Book (Title, Year) VALUES (@title, @year)", "The C Programming Language", 1978);
                db.Execute("INSERT INTO Book (Title, Year) VALUES (@title, @year)", "Structure and Interpretation of Computer Programs", 1985);
                Console.WriteLine("Last inserted id: {0}", db.GetLastInsertedId<long>());

                foreach (var book in db.Fetch<Book>("SELECT Id, Title, Year FROM Book ORDER BY Year"))
                    Console.WriteLine("Typed:   {0} {1} ({2})", book.Id, book.Title, book.Year);

                // Of the rows inserted above, only the 1985 one passes Year > 1980.
                foreach (dynamic row in db.Fetch("SELECT Title, Year FROM Book WHERE Year > @year", 1980))
                    Console.WriteLine("Dynamic: {0} ({1})", row.Title, row.Year);

                Console.WriteLine("Books: {0}", db.FetchScalar<long>("SELECT COUNT(*) FROM Book"));
            }
        }
    }
}
