/*
 * Downloads a database file and a list of document paths over FTP, and uploads log files.
 * SetServerVariable stores the server, credentials and download root in fields, then fetches the
 * database file into a DatabaseFile subfolder. After that, if the check file exists, it turns each
 * DownloadFiles value from GetFileDetails into a full FTP URI. Every transfer builds its request
 * through GetWebRequest, which reads the user and password fields, so each public transfer method
 * assigns them before calling it.
 */
using System;
using DAL_MelronixClient;
using System.Net;
using System.IO;
using System.Data;
using System.Collections.Generic;
using MelronixComponents;


namespace BLL_MELRONIXClient
{
   public class FTPHelper
   {
       #region Declaration

       private string    _ftpServerIP    = string.Empty;
       private string    _ftpUserID      = string.Empty;
       private string    _ftpPassword    = string.Empty;
       /// <summary>
       /// This is an instance field, so repeated SetServerVariable calls on one object keep
       /// appending to the same list.
       /// </summary>
       List<string>      fileNameList    = new List<string>();
       private string    _strAppDirectory= string.Empty;
       private string    _strLoggerPath= string.Empty;
       /// <summary>
       /// Passed to GetFileDetails to select which file rows are returned.
       /// </summary>
       private DateTime dtUpdatedDate;
       #endregion

       #region Constructor
       public FTPHelper(DateTime dtUpdateDate,string strLog)
        {
            dtUpdatedDate = dtUpdateDate;
            _strLoggerPath=strLog;
        }
       /// <summary>
       /// Leaves dtUpdatedDate at DateTime.MinValue and the logger path empty.
       /// </summary>
       public FTPHelper()
        {
        }
       #endregion

       #region Download Files From Server
       //Get list of files from server
       public List<string> SetServerVariable(string strFTPServer, string strFtpUser, string strFTPPass, string strDownLoadPath, string strCheckDBFile, string strConnectionString, string strDatabaseFileName)
       {
           try
           {
                _ftpServerIP = strFTPServer;
                _ftpUserID = strFtpUser;
                _ftpPassword = strFTPPass;
                _strAppDirectory = strDownLoadPath;

                DownloadDatabaseFile(CreateDirectory("DatabaseFile") + "\\", strDatabaseFileName, strFTPServer + "DatabaseFile/" + strDatabaseFileName, strFTPServer, strFtpUser, strFTPPass);
                
                BLL_MELRONIX bl = new BLL_MELRONIX(_strLoggerPath);
                DataTable dtDetails = null;

               // Without the check file, no rows are read and only previously accumulated entries
               // are returned.
               if (File.Exists(strCheckDBFile))
               {
                   dtDetails = bl.GetFileDetails(strConnectionString, dtUpdatedDate);
                   foreach (DataRow dr in dtDetails.Rows)
                   {
                       string strTemp = Convert.ToString(dr["DownloadFiles"]);
                       if (!string.IsNullOrEmpty(strTemp))
                       {
                           // Everything before the MelronixDocument marker is dropped. For
                           // example, C:\Data\MelronixDocument\a\b.pdf becomes
                           // MelronixDocument\a\b.pdf, then MelronixDocument/a/b.pdf, and finally
                           // the server prefix plus that path.
                           strTemp = strTemp.Substring(strTemp.IndexOf("MelronixDocument"));
                           strTemp = strTemp.Replace("\\", "/");
                           strTemp = strTemp.Replace("//", "/");
                           fileNameList.Add(strFTPServer + strTemp);
                       }
                   }
               }
           }
          
           catch (Exception ex)
           {
               throw ex;
           }
           return fileNameList;
       }

        private string CreateDirectory(string DirectoryName)
        {
            // Yields the download root joined with the folder name, e.g. root\DatabaseFile; an
            // existing folder is reused as is.
            string folderPath = Path.Combine(_strAppDirectory+"\\", DirectoryName);
            try
            {
                //Create directory if not exist
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                return folderPath;
            }
            catch (Exception ex)
            {
                 throw ex;
            }
        }

        //Get the object used to communicate with the server.
        private FtpWebRequest GetWebRequest(string method, string uri)
        {
            try
            {
                Uri url = new Uri(uri);

                // Returns null for non-FTP URIs; callers check the scheme themselves before
                // calling, so they never receive null.
                if (url.Scheme != Uri.UriSchemeFtp)
                    return null;

                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);

                request.Method = method;
                request.UseBinary = true;
                request.Credentials = new NetworkCredential(_ftpUserID, _ftpPassword);
                request.Proxy = null;
                request.KeepAlive = true;
                request.UsePassive = true;
                // 7 * 60000 milliseconds is a seven-minute timeout; binary mode keeps file bytes
                // unchanged.
                request.Timeout = 7 * 60000;
                return request;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //Downloads the file from ftp server to local directory
        public void DownloadFiles(string FilePath, string uri, string strFTPServer, string strFtpUser, string strFTPPass)
        {
            _ftpServerIP = strFTPServer;
            _ftpUserID = strFtpUser;
            _ftpPassword = strFTPPass;
            try
            {

                Uri url = new Uri(uri);
                // A non-FTP URI returns silently, without touching FilePath.
                if (url.Scheme != Uri.UriSchemeFtp)
                    return;

                FtpWebRequest request = GetWebRequest("RETR", uri);

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    Stream strm = response.GetResponseStream();
                    // FileMode.Create truncates any existing file at FilePath.
                    using (FileStream fs = new FileStream(FilePath, FileMode.Create))
                    {
                        int bufferSize = 4096;
                        byte[] buffer = new byte[bufferSize];

                        // Copies in blocks of up to 4096 bytes until Read returns 0, which marks
                        // the end of the response stream.
                        int size = strm.Read(buffer, 0, bufferSize);

                        while (size > 0)
                        {
                            fs.Write(buffer, 0, size);
                            size = strm.Read(buffer, 0, bufferSize);
                        }
                        fs.Close();
                    }
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }

        //Downloads the database file to a temporary file, then replaces the local copy
        public void DownloadDatabaseFile(string FilePath, string strDatabaseFileName, string uri, string strFTPServer, string strFtpUser, string strFTPPass)
        {
            _ftpServerIP = strFTPServer;
            _ftpUserID = strFtpUser;
            _ftpPassword = strFTPPass;
            try
            {

                Uri url = new Uri(uri);
                if (url.Scheme != Uri.UriSchemeFtp)
                    return;

                FtpWebRequest request = GetWebRequest("RETR", uri);

                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    Stream strm = response.GetResponseStream();
                    // The download goes to a Temp-prefixed file in the same folder, so the current
                    // database file stays untouched until the transfer finishes. A failed transfer
                    // leaves the existing copy in place.
                    using (FileStream fs = new FileStream(FilePath + "Temp" + strDatabaseFileName, FileMode.Create))
                    {
                        int bufferSize = 4096;
                        byte[] buffer = new byte[bufferSize];

                        int size = strm.Read(buffer, 0, bufferSize);

                        while (size > 0)
                        {
                            fs.Write(buffer, 0, size);
                            size = strm.Read(buffer, 0, bufferSize);
                        }
                        fs.Close();
                    }
                    response.Close();
                }

                if (File.Exists(FilePath + "Temp" + strDatabaseFileName))
                {
                    // File.Move throws if the target already exists, so the old copy is deleted
                    // first.
                    if(File.Exists(FilePath + strDatabaseFileName))
                    {
                            File.Delete(FilePath + strDatabaseFileName);
                    }            
                        File.Move(FilePath + "Temp" + strDatabaseFileName, FilePath + strDatabaseFileName);
                }
            }
            catch (WebException ex)
            {
                // Only WebException is logged here; IO errors from the file steps propagate
                // without this log line.
                Logger.LogText("Error While Downloading MDB file", _strLoggerPath);
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the download methods, this does not set _ftpServerIP, since only the credentials
        /// are needed for the request.
        /// </summary>
        public void SendLogs(string FilePath, string uri, string strFtpUser, string strFTPPass)
        {
            _ftpUserID = strFtpUser;
            _ftpPassword = strFTPPass;
            try
            {
                Uri url = new Uri(uri);
                if (url.Scheme != Uri.UriSchemeFtp)
                    return;

                FtpWebRequest request = GetWebRequest("STOR", uri);
                byte[] fileContents;
                using (StreamReader sourceStream = new StreamReader(FilePath))
                {
                    // The whole file is read as text and re-encoded to UTF-8, so the uploaded
                    // bytes can differ from the file's original encoding.
                    fileContents = System.Text.Encoding.UTF8.GetBytes(sourceStream.ReadToEnd());
                    sourceStream.Close();
                }

                // ContentLength is the UTF-8 byte count, not the character count.
                request.ContentLength = fileContents.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(fileContents, 0, fileContents.Length);
                    requestStream.Close();
                }

                // Fetching the response completes the STOR command on the server side.
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
            }
            catch (WebException ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
