/*
 * Runs a client start-up from the command line. It points a DBSynchronizer at a SQLite database
 * inside the download folder, prints the splash dates, and downloads each document URI the
 * synchronizer lists as changed since the given date. It then prints the splash dates again. Any
 * exception in these steps is printed and does not stop the final upload of the log file, if one
 * exists.
 */
using System;
using System.IO;
using BLL_MELRONIXClient;

//What a client does at start-up: show the splash dates, sync the database, fetch the new documents, send the log
class Program
{
    static void Main(string[] args)
    {
        // Six arguments are needed; args[5] is parsed only inside the try below, so a bad date is
        // printed as an error rather than crashing.
        if (args.Length < 6)
        {
            Console.WriteLine("usage: example ftp://HOST:PORT/ USER PASS DOWNLOAD-FOLDER DB-FILE-NAME SINCE");
            return;
        }
        string strHost = args[0], strUser = args[1], strPass = args[2], strDownLoadPath = Path.GetFullPath(args[3]), strDBName = args[4];
        // For example, folder /tmp/dl and name Sync.mdb give /tmp/dl/DatabaseFile/Sync.mdb.
        string strDBFile = Path.Combine(strDownLoadPath, "DatabaseFile", strDBName);
        string strLog = Path.Combine(strDownLoadPath, "log.txt");
        Directory.CreateDirectory(strDownLoadPath);
        DBSynchronizer objSync = new DBSynchronizer("Driver=SQLite3;Database=" + strDBFile.Replace("\\", "/"), strLog, strDBFile);
        try
        {
            Console.WriteLine("Splash: " + string.Join(", ", objSync.UpdateSplashStatus().ToArray()));
            FTPHelper objFTP = new FTPHelper();
            foreach (string strUri in objSync.DownLoadFile(strHost, strDBName, strDownLoadPath, strUser, strPass, DateTime.Parse(args[5])))
            {
                Console.WriteLine("Document: " + strUri);
                objFTP.DownloadFiles(Path.Combine(strDownLoadPath, Path.GetFileName(strUri)), strUri, strHost, strUser, strPass);
            }
            Console.WriteLine("Splash: " + string.Join(", ", objSync.UpdateSplashStatus().ToArray()));
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
        }
        if (File.Exists(strLog))
        {
            // The target is built by plain concatenation, so the host argument must end with "/"
            // as the usage shows.
            new FTPHelper().SendLogs(strLog, strHost + "Logs/log.txt", strUser, strPass);
            Console.WriteLine("Log sent to " + strHost + "Logs/log.txt");
        }
    }
}
