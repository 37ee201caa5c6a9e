/*
 * Runs a small end-to-end demo in the folder given on the command line. It recreates a SQLite
 * database with a Book table, inserts two Book objects, reads the table back through a DataSet
 * into a list of Book and prints each row. It then draws a 400x300 PNG, derives a JPEG thumbnail
 * from it and prints the thumbnail's size. Finally it writes one log line and prints where that
 * day's log file lies. Exit code 1 means wrong arguments and 0 a finished run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TaldeRa.BaseCommon;
using TaldeRa.BaseCommon.Data;

namespace TaldeRa.BaseCommon.Example
{
    /// <summary>
    /// 与数据表同名的实体
    /// </summary>
    public class Book
    {
        /// <summary>
        /// The property names match the table's column names ID, Title and Pages, which is what
        /// lets the rows read back fill these properties.
        /// </summary>
        public long ID { get; set; }
        public string Title { get; set; }
        public int Pages { get; set; }
    }

    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: TaldeRa.BaseCommon.Example.exe <folder>");
                return 1;
            }
            string folder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(folder);

            string dbFile = Path.Combine(folder, "books.db");
            // Deleting any earlier database makes each run start empty, so CREATE TABLE does not
            // meet an existing Book table and the listing shows only this run's two rows.
            if (File.Exists(dbFile)) File.Delete(dbFile);
            string connection = "Data Source=" + dbFile;
            SqliteHelper.CreateDatabase(dbFile);
            SqliteHelper.CreateTableCommand(connection, "CREATE TABLE Book ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, Title TEXT, Pages INT)");
            SqliteHelper.Insert(connection, new Book { Title = "SQLite in Practice", Pages = 320 });
            SqliteHelper.Insert(connection, new Book { Title = "GDI+ Notes", Pages = 180 });
            Console.WriteLine("database: " + dbFile);
            List<Book> books = DataObjectConverter.ChangeDataSetToList<Book>(SqliteHelper.GetDataSet(connection, "Book", ""));
            foreach (Book book in books)
                Console.WriteLine("  book " + book.ID + ": " + book.Title + ", " + book.Pages + " pages");

            string picture = Path.Combine(folder, "picture.png");
            using (Bitmap bmp = new Bitmap(400, 300))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillEllipse(Brushes.SteelBlue, 50, 50, 300, 200);
                }
                bmp.Save(picture, System.Drawing.Imaging.ImageFormat.Png);
            }
            string thumbnail = Path.Combine(folder, "thumbnail.jpg");
            if (File.Exists(thumbnail)) File.Delete(thumbnail);
            // With limit 100 in Auto mode the longer side is capped and the ratio kept, so the
            // 400x300 picture is expected to come out 100x75.
            bool made = ImageTool.MakeSmallImage(picture, thumbnail, 100, ImageTool.LimitSideMode.Auto);
            // Image.FromFile keeps the file open, so the using block releases it once width and
            // height are printed.
            using (Image small = Image.FromFile(thumbnail))
                Console.WriteLine("thumbnail: " + thumbnail + " (" + made + ", " + small.Width + "x" + small.Height + ")");

            Logs.Write("example stored " + books.Count + " books in " + dbFile);
            // Only rebuilds the log path from the application base folder and today's date; it
            // does not ask Logs where it wrote.
            Console.WriteLine("log: " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "_log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
            return 0;
        }
    }
}
