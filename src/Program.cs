/*
 * Runs connectivity checks through a Library object, either once from command-line arguments or
 * for many rows of a workbook. With arguments, args[0] picks the check and its result is printed
 * to the console. With no arguments, it opens ConnectivityCheck.xls from the current directory and
 * reads rows from row 2 until the type cell in column 2 is empty. For each row it runs the check
 * when column 6 is "Y" or writes "Skipped" when it is "N", puts the result in column 5, and saves
 * after each row. At the end it saves a copy under a folder named by date and time.
 */
using System;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace ConnectivityCheck
{
    class Program
    {
        static void Main(string[] args)
        {
            Library library = new Library();

            // Server, File, Directory, Website and WebService need args[1]; Database needs args[1]
            // as the server and args[2] as the database name.
            if (args.Length > 0)
            {
                Console.WriteLine("\nAccessibility check starts... \n" );

                switch (args[0])
                {
                    case "Server":
                        Console.WriteLine("Checking server connection... \n");
                        Console.WriteLine(library.CheckServer(args[1]));
                        break;
                    case "Database":
                        Console.WriteLine("Checking database connection... \n");
                        // Uses Windows integrated authentication, so the arguments "Database SRV1
                        // Sales" give "Server= SRV1; Database= Sales;Integrated Security=SSPI;".
                        Console.WriteLine(library.CheckDbConnection("Server= " + args[1] + "; " + "Database= " + args[2] + ";" + "Integrated Security=SSPI;"));
                        break;
                    case "File":
                        Console.WriteLine("Checking file accessibility... \n");
                        Console.WriteLine(library.CheckFile(args[1]));
                        break;
                    case "Directory":
                        Console.WriteLine("Checking directory accessibility... \n");
                        Console.WriteLine(library.CheckDirectory(args[1]));
                        break;
                    case "Website":
                        Console.WriteLine("Checking website availability... \n");
                        Console.WriteLine(library.CheckWebSite(args[1]));
                        break;
                    case "WebService":
                        Console.WriteLine("Checking web-service availability... \n");
                        Console.WriteLine(library.CheckWebService(args[1]));
                        break;
                    default:
                        Console.WriteLine(args[0] + " operation not implemented. \n");
                        break;
                }
            }
            else
            {
                // Workbook mode: the input file and the output folders are all relative to the
                // current directory.
                string fileName = Path.Combine(Directory.GetCurrentDirectory(), "ConnectivityCheck.xls");
                string currentDay = System.DateTime.Now.ToString("dd-MM-yyyy");
                // The "tt" specifier appends the AM/PM designator, so 14:05:09 gives "14.05.09
                // PM". Periods are used because colons are not allowed in Windows folder names.
                string currentTime = System.DateTime.Now.ToString("HH.mm.ss tt");
                Directory.CreateDirectory(currentDay);
                // CreateDirectory has no effect on a folder that already exists, so both calls
                // work on repeated runs within the same day.
                Directory.CreateDirectory(Path.Combine(currentDay, currentTime));

                Excel.Application oXL = new Excel.Application();
                oXL.Visible = true;
                // Turning alerts off stops Excel from showing prompts, such as the overwrite
                // confirmation on the later SaveAs, that would block the loop.
                oXL.DisplayAlerts = false;

                // The third argument opens the workbook for writing.
                Excel.Workbook oWB  = oXL.Workbooks.Open(fileName, 0, false, 5, "", "", true, Excel.XlPlatform.xlWindows, "\t",false, false, 0, true, 1, 0);
                Excel.Worksheet oSheet = (Excel.Worksheet) oWB.ActiveSheet;

                // Row 1 holds headers, so rows start at 2.
                int rowNumber = 2;
                // These are objects because the Cells indexer takes object arguments. line is
                // reset from rowNumber after each row so the two stay equal.
                object line = 2;
                object typeColumn = 2;

                try
                {
                    while (((Excel.Range)oSheet.Cells[line, typeColumn]).Value2 != null)
                    {
                        string id;
                        string type;
                        string target;
                        string database;
                        string decision;

                        // Column layout: 1 id, 2 type, 3 target, 4 database, 5 result, 6 decision.
                        // An empty id, target or decision cell has a null Value2, so ToString
                        // throws here and the catch block handles it.
                        id = ((Excel.Range)oSheet.Cells[line, 1]).Value2.ToString();
                        type = ((Excel.Range)oSheet.Cells[line, typeColumn]).Value2.ToString();
                        target = ((Excel.Range)oSheet.Cells[line, 3]).Value2.ToString();
                        decision = ((Excel.Range)oSheet.Cells[line, 6]).Value2.ToString();

                        // A decision other than "Y" or "N" leaves column 5 as it was.
                        if (decision == "Y")
                        {
                            switch (type)
                            {
                                // In each case the status text is replaced at once by the check's
                                // result, so only the result remains in the cell.
                                case "Server":
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking server connection... \n";
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckServer(target);
                                    break;
                                case "Database":
                                    // Column 4 is read only for Database rows.
                                    database = ((Excel.Range)oSheet.Cells[line, 4]).Value2.ToString();
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking database connection... \n";

                                    if (target.Contains("."))
                                    {
                                        if (!target.Contains(","))
                                        {
                                            target += ",1433";
                                        }
                                    }
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckDbConnection("Server= " + target + "; " + "Database= " + database + ";" + "Integrated Security=SSPI;");
                                    break;
                                case "File":
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking file accessibility... \n";
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckFile(target);
                                    break;
                                case "Directory":
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking directory accessibility... \n";
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckDirectory(target);
                                    break;
                                case "Website":
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking website availability... \n";
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckWebSite(target);
                                    break;
                                case "WebService":
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Checking web-service availability... \n";
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = library.CheckWebService(target);
                                    break;
                                default:
                                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = type + " operation not implemented. \n";
                                    break;
                            }
                        }
                        else if (decision == "N")
                        {
                            ((Excel.Range)oSheet.Cells[line, 5]).Value2 = "Skipped";
                        }

                        // Saving after each row keeps the results written so far in the original
                        // file if a later row throws.
                        oXL.Application.ActiveWorkbook.Save();

                        rowNumber++;
                        line = rowNumber;
                    }

                    // The copy is saved in the Excel 97-2003 format. After SaveAs the open
                    // workbook is the copy, so Close(true) writes into the copy, and the original
                    // keeps only the per-row saves.
                    oWB.SaveAs(Path.Combine(Directory.GetCurrentDirectory(), currentDay, currentTime, "ConnectivityCheck.xls"), Excel.XlFileFormat.xlWorkbookNormal, null, null, null, null, Excel.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    oWB.Close(true, null, null);
                }
                catch (Exception ex)
                {
                    ((Excel.Range)oSheet.Cells[line, 5]).Value2 = ex.Message;
                    // The exception message is first written to column 5 of the row being
                    // processed. The workbook is then saved to the dated copy, saved again,
                    // closed, Excel is quit, and the message is printed, so the loop stops at the
                    // first failing row.
                    oWB.SaveAs(Path.Combine(Directory.GetCurrentDirectory(), currentDay, currentTime, "ConnectivityCheck.xls"), Excel.XlFileFormat.xlWorkbookNormal, null, null, null, null, Excel.XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
                    oWB.Save();
                    oWB.Close(true, null, null);
                    oXL.Quit();
                    Console.WriteLine(ex.Message); 
                }
            }


        }
    }
}
