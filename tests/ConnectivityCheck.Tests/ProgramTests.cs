using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ConnectivityCheck.Tests
{
    /// <summary>
    /// Runs ConnectivityCheck.exe under Mono as a user does.
    /// </summary>
    public class ProgramTests
    {
        private static readonly string Build = AppDomain.CurrentDomain.BaseDirectory;
        private static int requests;
        /// <summary>
        /// Initialized after requests, so the listener thread counts into a field that already
        /// exists.
        /// </summary>
        private static readonly string Url = Serve();

        [Theory]
        [InlineData("File ConnectivityCheck.exe", "File ConnectivityCheck.exe is reachable.")]
        [InlineData("File missing", "File missing is not reachable: Could not find")]
        [InlineData("Directory .", "Directory . is reachable.")]
        [InlineData("Server localhost", "Server localhost is reachable.")]
        [InlineData("Website URL/ok", "Website URL/ok is reachable.")]
        [InlineData("Website URL/missing", "Website URL/missing is not reachable: The remote server returned an error: (404)")]
        [InlineData("WebService URL/ok", "Web service URL/ok is reachable.")]
        [InlineData("Database localhost Inventory", "Database is reachable.")]
        [InlineData("Database localhost Payroll", "Database is not reachable: Cannot open database \"Payroll\"")]
        [InlineData("Ping localhost", "Ping operation not implemented.")]
        public void CommandLine(string arguments, string expected)
        {
            // "URL" becomes the listener's address in both strings, and Contains needs the
            // expected text only as a substring, so "Could not find" matches whatever path
            // follows.
            Assert.Contains(expected.Replace("URL", Url), Run(arguments.Replace("URL", Url), Build));
        }

        [Fact]
        public void WorkbookRun()
        {
            string folder = Workbook("1 Website " + Url + "/ok - Y", "2 Database 127.0.0.1 Inventory Y", "3 File missing - N", "4 Ping localhost - Y", "5 - missing - Y", "6 File missing - Y");
            int before = requests;
            Run("", folder);

            // Only row 1 may reach the listener: the N row and every row from the empty Type on
            // must send nothing.
            Assert.Equal(before + 1, requests);
            string[] files = Directory.GetFiles(folder, "*.xls", SearchOption.AllDirectories);
            // The template and one further copy, and both must hold the same results.
            Assert.Equal(2, files.Length);
            foreach (string file in files)
            {
                Assert.Equal("Website " + Url + "/ok is reachable.", Result(file, 1));
                Assert.Equal("Database is reachable.", Result(file, 2));
                Assert.Equal("Skipped", Result(file, 3));
                // This Result text ends with a space and a newline, unlike the command-line output
                // checked by Contains.
                Assert.Equal("Ping operation not implemented. \n", Result(file, 4));
                Assert.Null(Result(file, 6));
            }
        }

        [Fact]
        public void WorkbookRunStopsAtEmptyTarget()
        {
            string folder = Workbook("1 File - - Y", "2 File missing - Y");
            Run("", folder);

            // The copy is looked for in the folder's first subdirectory, not beside the template.
            string copy = Directory.GetFiles(Directory.GetDirectories(folder)[0], "*.xls", SearchOption.AllDirectories)[0];
            Assert.Equal("Object reference not set to an instance of an object", Result(copy, 1));
            Assert.Null(Result(copy, 2));
        }

        /// <summary>
        /// Runs ConnectivityCheck.exe in the folder, with the SQL Server stand-in holding Inventory.
        /// </summary>
        private static string Run(string arguments, string folder)
        {
            using (Process server = Start("SqlServer.exe Inventory", Build))
            {
                server.StandardOutput.ReadLine();
                string output = Start("ConnectivityCheck.exe " + arguments, folder).StandardOutput.ReadToEnd();
                server.Kill();
                return output;
            }
        }

        private static Process Start(string command, string folder)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(Build, command));
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            return Process.Start(start);
        }

        /// <summary>
        /// Serves 200 for /ok and 404 for other paths on 127.0.0.1, counting the requests.
        /// </summary>
        private static string Serve()
        {
            HttpListener listener = new HttpListener();
            // A port from 20000 to 59999; one already in use makes Start throw and fails the whole
            // class.
            string url = "http://127.0.0.1:" + new Random().Next(20000, 60000);
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    Interlocked.Increment(ref requests);
                    context.Response.StatusCode = context.Request.Url.AbsolutePath == "/ok" ? 200 : 404;
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        /// <summary>
        /// Makes a folder holding the template with these rows: Id, Type, Target, Database and
        /// Decision, split by spaces, "-" for an empty cell.
        /// </summary>
        private static string Workbook(params string[] rows)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            HSSFWorkbook workbook = new HSSFWorkbook(File.OpenRead(Path.Combine(Build, "ConnectivityCheck.xls")));
            for (int row = 0; row < rows.Length; row++)
            {
                // Row 0 keeps the template's header, so test row n lands on sheet row n, the index
                // Result takes.
                IRow cells = workbook.GetSheetAt(0).CreateRow(row + 1);
                string[] values = rows[row].Split(' ');
                // Each spec needs at least five space-separated values, or values[column] throws.
                for (int column = 0; column < 5; column++)
                {
                    if (values[column] != "-")
                    {
                        // Decision goes to column 5, leaving column 4 free for the Result. For "3
                        // File missing - N" the cells are 0=3, 1=File, 2=missing, 5=N, and 3 stays
                        // empty.
                        cells.CreateCell(column == 4 ? 5 : column).SetCellValue(values[column]);
                    }
                }
            }
            using (FileStream stream = File.Create(Path.Combine(folder, "ConnectivityCheck.xls")))
            {
                workbook.Write(stream);
            }
            return folder;
        }

        private static string Result(string file, int row)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                ICell cell = new HSSFWorkbook(stream).GetSheetAt(0).GetRow(row).GetCell(4);
                // Null means no result was written to that row.
                return cell == null ? null : cell.StringCellValue;
            }
        }
    }
}
