/*
 * Integration tests that drive DBSynchronizer, FTPHelper and Logger against a real FTP server
 * process, with database files built by sqlite3 from Schema.sql. The server and its root folder
 * are shared by the whole test class through the fixture. xUnit builds a new JobTests per test, so
 * each test gets a fresh local folder. Between them the tests cover database replacement and
 * document listing, error logging, splash dates, document download and log upload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BLL_MELRONIXClient;
using MelronixComponents;
using Xunit;

//A real pyftpdlib server on 127.0.0.1, serving a temporary folder
public class FtpServer : IDisposable
{
    public string Root = JobTests.NewFolder(), Host;
    Process proc;

    public FtpServer()
    {
        // Port 0 lets the OS pick a free port; the listener is stopped so the server can bind it.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Host = "ftp://127.0.0.1:" + port + "/";
        // These folders give the server the DatabaseFile and MelronixDocument layout the tests put
        // files into.
        Directory.CreateDirectory(Path.Combine(Root, "DatabaseFile"));
        Directory.CreateDirectory(Path.Combine(Root, "MelronixDocument"));
        // The -w flag grants write access, which the log upload test needs.
        proc = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -u user -P pass -d " + Root + " -w")
            { UseShellExecute = false, RedirectStandardError = true });
        proc.BeginErrorReadLine();
        // Polls every 100 ms until the server accepts a connection, and rethrows after 100 retries
        // (about ten seconds).
        for (int i = 0; ; i++)
            try { new TcpClient("127.0.0.1", port).Close(); break; }
            catch (SocketException) { if (i == 100) throw; System.Threading.Thread.Sleep(100); }
    }

    public void Dispose() { proc.Kill(); }
}

public class JobTests : IClassFixture<FtpServer>
{
    FtpServer ftp;
    /// <summary>
    /// Because this is a per-instance initializer, every test gets its own empty folder.
    /// </summary>
    string local = NewFolder();

    public JobTests(FtpServer server) { ftp = server; }

    public static string NewFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    //Makes a database file from the shipped schema with sqlite3
    static void MakeDatabase(string path, string inserts)
    {
        // The schema and then the inserts are fed on standard input; a nonzero exit fails the
        // test.
        Process p = Process.Start(new ProcessStartInfo("sqlite3", path) { UseShellExecute = false, RedirectStandardInput = true });
        p.StandardInput.Write(File.ReadAllText("Schema.sql") + inserts);
        p.StandardInput.Close();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    DBSynchronizer Synchronizer(string dbName)
    {
        string db = Path.Combine(local, "DatabaseFile", dbName);
        return new DBSynchronizer("Driver=SQLite3;Database=" + db, Path.Combine(local, "log.txt"), db);
    }

    [Fact]
    public void SyncReplacesDatabaseAndListsDocumentsChangedSince()
    {
        // Rows: New.pdf after the cutoff, Old.pdf before it, and an empty path after it. Only
        // New.pdf is expected back, with the D:\Server\ prefix turned into the host and forward
        // slashes.
        MakeDatabase(Path.Combine(ftp.Root, "DatabaseFile", "Sync.mdb"),
            @"INSERT INTO FileDetails VALUES ('D:\Server\MelronixDocument\New.pdf', '2026-12-05 10:00:00'),
              ('D:\Server\MelronixDocument\Old.pdf', '2026-10-01 10:00:00'), ('', '2026-12-06 10:00:00');");
        Directory.CreateDirectory(Path.Combine(local, "DatabaseFile"));
        // This placeholder must end up byte-identical to the server copy.
        File.WriteAllText(Path.Combine(local, "DatabaseFile", "Sync.mdb"), "old copy");

        var list = Synchronizer("Sync.mdb").DownLoadFile(ftp.Host, "Sync.mdb", local, "user", "pass", new DateTime(2026, 11, 1));

        Assert.Equal(new[] { ftp.Host + "MelronixDocument/New.pdf" }, list);
        Assert.Equal(File.ReadAllBytes(Path.Combine(ftp.Root, "DatabaseFile", "Sync.mdb")), File.ReadAllBytes(Path.Combine(local, "DatabaseFile", "Sync.mdb")));
        // No temporary TempSync.mdb may remain after the swap.
        Assert.False(File.Exists(Path.Combine(local, "DatabaseFile", "TempSync.mdb")));
    }

    [Fact]
    public void SyncWithDatabaseMissingOnServerThrowsAndAppendsDatedLogLine()
    {
        // This earlier line proves that the error is appended rather than overwriting the log.
        Logger.LogText("earlier", Path.Combine(local, "log.txt"));

        Assert.Throws<WebException>(() => Synchronizer("Missing.mdb").DownLoadFile(ftp.Host, "Missing.mdb", local, "user", "pass", DateTime.MinValue));

        string[] lines = File.ReadAllLines(Path.Combine(local, "log.txt"));
        Assert.Equal(2, lines.Length);
        Assert.EndsWith("earlier", lines[0]);
        Assert.EndsWith("Error While Downloading MDB file", lines[1]);
        // The first 19 characters are Logger's yyyy-MM-dd HH:mm:ss stamp.
        Assert.True(DateTime.Now - DateTime.Parse(lines[1].Substring(0, 19)) < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void SplashStatusReadsLastUpdatesOrGivesNowWithoutDatabase()
    {
        Directory.CreateDirectory(Path.Combine(local, "DatabaseFile"));
        MakeDatabase(Path.Combine(local, "DatabaseFile", "Splash.mdb"),
            "INSERT INTO SyncDetails VALUES ('Other Process', '2026-01-01 00:00:00'), ('Offline Database Process', '2026-12-01 08:00:00'), ('Optional Equipment Price Process', '2026-12-02 09:30:00');");

        // Only the two named processes are expected, in this order; the Other Process row is
        // ignored.
        Assert.Equal(new object[] { new DateTime(2026, 12, 1, 8, 0, 0), new DateTime(2026, 12, 2, 9, 30, 0) }, Synchronizer("Splash.mdb").UpdateSplashStatus().ToArray());

        // None.mdb does not exist, so both dates should be the current time.
        var now = Synchronizer("None.mdb").UpdateSplashStatus();
        Assert.Equal(2, now.Count);
        Assert.All(now.ToArray(), d => Assert.True(DateTime.Now - (DateTime)d < TimeSpan.FromMinutes(1)));
    }

    [Fact]
    public void SplashStatusOnUnreadableDatabaseLogsAndThrows()
    {
        Directory.CreateDirectory(Path.Combine(local, "DatabaseFile"));
        // A text file stands where a database is expected, so reading it must fail.
        File.WriteAllText(Path.Combine(local, "DatabaseFile", "Bad.mdb"), "not a database");

        Assert.ThrowsAny<Exception>(() => Synchronizer("Bad.mdb").UpdateSplashStatus());

        Assert.EndsWith("Splash Error", File.ReadAllText(Path.Combine(local, "log.txt")).Trim());
    }

    [Fact]
    public void DownloadFilesFetchesDocumentAndIgnoresNonFtpUri()
    {
        File.WriteAllText(Path.Combine(ftp.Root, "MelronixDocument", "Doc.pdf"), "document");
        string target = Path.Combine(local, "Doc.pdf");

        new FTPHelper().DownloadFiles(target, ftp.Host + "MelronixDocument/Doc.pdf", ftp.Host, "user", "pass");
        Assert.Equal("document", File.ReadAllText(target));

        // A non-ftp URI must not produce any file.
        new FTPHelper().DownloadFiles(Path.Combine(local, "Web.pdf"), "http://127.0.0.1/Doc.pdf", ftp.Host, "user", "pass");
        Assert.False(File.Exists(Path.Combine(local, "Web.pdf")));
    }

    [Fact]
    public void SendLogsStoresFileOnServer()
    {
        File.WriteAllText(Path.Combine(local, "log.txt"), "log line");

        // The server stores the upload under its root with the name taken from the URI.
        new FTPHelper().SendLogs(Path.Combine(local, "log.txt"), ftp.Host + "client.log", "user", "pass");

        Assert.Equal("log line", File.ReadAllText(Path.Combine(ftp.Root, "client.log")));
    }
}
