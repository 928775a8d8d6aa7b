/*
 * Gets FTP downloads done and reports last-update dates read from the local database. DownLoadFile
 * builds an FTPHelper from the update date and logger path, then passes it the stored connection
 * string and check-file path. UpdateSplashStatus queries sync details only when the check file
 * exists. It collects the parsed LastUpdateAt values for two named processes, and falls back to
 * two current-time values when no table was read.
 */
using System;
using DAL_MelronixClient;
using System.Data;
using MelronixComponents;
using System.Net.Security;
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace BLL_MELRONIXClient
{
    public class DBSynchronizer
    {
        string strLoggerPath;
        string strCheckDBFile;
        string strConnectionString = string.Empty;
        FtpWebRequest ftpRequest = null;
        FtpWebResponse ftpResponse = null;
        Stream ftpStream = null;
        int bufferSize = 4096;

        /// <summary>
        /// The check-file path decides whether the database is queried at all, both here and inside
        /// FTPHelper.
        /// </summary>
        public DBSynchronizer(string strConnection, string strLog, string strDBFile)
        {
            strConnectionString = strConnection;
            strLoggerPath = strLog;
            strCheckDBFile = strDBFile;
        }

        public List<string> DownLoadFile(string strHost, string strDatabaseFileName, string strDownLoadPath, string strUser, string strPass, DateTime dtUpdateDate)
        {
            try
            {
                FTPHelper objFTP=new FTPHelper(dtUpdateDate, strLoggerPath);
                return objFTP.SetServerVariable
                        (strHost, strUser, strPass, strDownLoadPath, strCheckDBFile, strConnectionString, strDatabaseFileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dates come out in the table's row order, not in process-name order. A row whose
        /// LastUpdateAt fails to parse adds nothing, so the list may hold fewer than two entries,
        /// or more if a process name repeats.
        /// </summary>
        public System.Collections.ArrayList UpdateSplashStatus()
        {
            System.Collections.ArrayList arr = new System.Collections.ArrayList();

            try
            {
               BLL_MELRONIX bl = new BLL_MELRONIX(strLoggerPath) ;
               DataTable dtDetails = null ;
               DateTime DT ;

               if (File.Exists(strCheckDBFile))
               {
                   dtDetails = bl.GetSyncDetails(strConnectionString);
               }
               if (dtDetails != null)
               {
                   foreach (DataRow dr in dtDetails.Rows)
                   {
                       if (dr["SyncProcess"].ToString() == "Offline Database Process")
                           if (DateTime.TryParse(dr["LastUpdateAt"].ToString(), out DT))
                               arr.Add(DT);

                       if (dr["SyncProcess"].ToString() == "Optional Equipment Price Process")
                           if (DateTime.TryParse(dr["LastUpdateAt"].ToString(), out DT))
                               arr.Add(DT);
                   }
               }
               else
               {
                   // This branch runs when the check file is missing or the query returned null,
                   // giving callers two dates either way.
                   arr.Add(DateTime.Now);
                   arr.Add(DateTime.Now);
               }
               dtDetails = null;
               return arr;
            }
            catch (Exception ex)
            {
                Logger.LogText("Splash Error", strLoggerPath);
                throw ex;
            }

        }

    }
}
