/*
 * Runs maintenance tasks named in the first command-line argument as a '|'-separated list, for
 * example "dbmigration|update". A named mutex lets only one copy run at a time. "dbmigration"
 * exchanges the contents of intelliPaper.DB.dll and intelliPaper.DB1.dll through tempDB.db, with
 * up to ten attempts. "update" uses UpdateTask to download the installer over FTP to the Desktop
 * and then starts it. Any other task name prints its progress lines and does nothing else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;



namespace cyreFen.Test.Automation.RR
{
    class Program
    {
        /// <summary>
        /// Created with initial ownership in OneInstanceCheck and released at the end of Main; a
        /// mutex can only be released by the thread that owns it, so both calls must stay on the
        /// main thread.
        /// </summary>
        private static Mutex OneInstanceLock;

        #region Switcher
        // Set once intelliPaper.DB.dll holds the new library: a retry then goes on with the last
        // copy, and doesn't copy over tempDB.db, the only copy of the old one.
        private static bool dbReplaced = false;
        /// <summary>
        /// Exchanges the two library files in the current directory with three copies: DB to
        /// tempDB.db, DB1 to DB, then tempDB.db to DB1. It returns the exception instead of
        /// throwing, so Main can retry. For example, if the third copy fails after the second
        /// succeeded, the next call skips the first two copies and only repeats the third.
        /// </summary>
        private static Exception _switch()
        {
            string directory = System.IO.Directory.GetCurrentDirectory() + @"\";
            try
            {
                if (!dbReplaced)
                {
                    File.Copy(directory + "intelliPaper.DB.dll", directory + "tempDB.db", true);

                    File.Copy(directory + "intelliPaper.DB1.dll", directory + "intelliPaper.DB.dll", true);
                    dbReplaced = true;
                }

                // Puts the old library from tempDB.db into DB1. Clearing the flag afterwards makes
                // the next successful call do a full exchange again.
                File.Copy(directory + "tempDB.db", directory + "intelliPaper.DB1.dll", true);
                dbReplaced = false;


               
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
            

        }
        #endregion

        /// <summary>
        /// Returns false if a process already holds a mutex named "cyreFenTestRR". Otherwise it
        /// creates and owns one. If another process creates it between OpenExisting and the
        /// constructor, createNew is false and the check also fails.
        /// </summary>
        private static bool OneInstanceCheck()
        {
            try
            {
                Program.OneInstanceLock = Mutex.OpenExisting("cyreFenTestRR");
                return false;
            }
            catch
            {
                bool createNew;
                Program.OneInstanceLock = new Mutex(true, "cyreFenTestRR", out createNew);
                if (createNew)
                {
                    return true;

                }
            }
            return false;
        }

        static void Main(string[] args)
        {
            Console.WriteLine(
           "     cyreFen Test Automation Update and Migration utility(R)         ");

            Console.WriteLine(
             "|------------------------------------------------------------------|");

            Console.WriteLine(
             "| Do not start this utility manually, this utility will be started |");

            Console.WriteLine(
             "| on its own in an on-demand fashion                               |");

            Console.WriteLine(
             "| This utility tries to migrate your database, or tries to upgrade |");

            Console.WriteLine(
             "| the cyreFen Test Management System.                           |");

            Console.WriteLine(
             "|------------------------------------------------------------------|");

            Console.WriteLine("loaded tasks:");
            List<string> TaskList = new List<string>();

            if (!OneInstanceCheck())
            {
                Console.WriteLine("                   **********Conflict***********");
                Console.WriteLine("                   * Other operations pending. *");
                Console.WriteLine("                   * This utility will now Quit*");
                Console.WriteLine("                   *****************************");
            }
            else
            {
                if (args.Length == 0)
                {
                    Console.WriteLine("                   ******No tasks specified******");
                    Console.WriteLine("                   * This utility will now Quit *");
                    Console.WriteLine("                   ******************************");
                }
                else
                {
                    // Only args[0] is read, and any further arguments are ignored. Empty pieces
                    // are dropped, so "dbmigration||update|" yields two tasks.
                    string taskstr = args[0];
                    //parse the args
                    string[] tasks = taskstr.Split('|');
                    //add tasks to the task list
                    for (int i = 0; i < tasks.Length; i++)
                    {
                        
                        string sample = tasks[i];
                        if (sample != "")
                        {
                            Console.WriteLine(sample);
                            TaskList.Add(sample);
                        }
                    }

                    int performing = 0;
                    foreach (string t in TaskList)
                    {
                        Console.WriteLine("\n");
                        // With two tasks this prints "performing 1 of 2 tasks" and then
                        // "performing 2 of 2 tasks".
                        Console.WriteLine(string.Concat("performing ", ++performing, " of ", TaskList.Count ," tasks"));

                        Console.WriteLine(t + " in progress");

                        if (t == "dbmigration")
                        {

                            int retries = 0;
                            Exception exe;
                          
                            // The sleep comes before every attempt, including the first, so ten
                            // failures cost about twenty seconds. After that the loop ends with
                            // only the printed messages and moves on to the next task.
                            while (retries < 10)
                            {
                                Thread.Sleep(2000);
                                retries = retries + 1;
                                exe =  _switch();
                               
                                if(exe!=null)
                                {
                                    Console.WriteLine("*********task failed attempt {0}:{1}*********", retries,exe.Message);
                                    Console.WriteLine(exe.Message);
                                }

                                else
                                {
                                    Console.WriteLine("*********ok*********");
                                    break;
                                }

                            }

                            
                        }
                        if (t == "update")
                        {
                            try
                            {
                                // An empty original version is passed because only
                                // DownloadAndRunNewVersion is used here, and it does not compare
                                // versions.
                                UpdateTask updateTask = new UpdateTask("", "<ftp-password>", "<ftp-user>");


                                string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + @"\cyreFen.Management.Automation.msi";

                                updateTask.DownloadAndRunNewVersion(path);

                                // The download only writes the file, so the .msi is opened here
                                // through its shell association.
                                System.Diagnostics.Process.Start(path);
                                Console.WriteLine("*********ok*********");
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("*********task failed:{0}*********",e.Message);
                                Console.WriteLine(e.Message);

                            }
                        }

                        
                        Console.WriteLine("operations finished\nAnykey to continue");
                        
                    }

                    // Waits for a key so the console output can be read before the mutex is
                    // released.
                    Console.ReadKey();
                    Program.OneInstanceLock.ReleaseMutex();
                }
            }

            

        }
       
    }

    

   
}
