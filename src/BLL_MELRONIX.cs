/*
 * Reads the local database's sync and document tables by handing a connection string and a fixed
 * query to DAL_MELRONIX, which returns each result as a DataTable.
 */
using System;
using System.Data;
using DAL_MelronixClient;

namespace BLL_MELRONIXClient
{
    public class BLL_MELRONIX
    {
        string strLoggerPath;
        DAL_MELRONIX objDAL = new DAL_MELRONIX();

        public BLL_MELRONIX(string strLog)
        {
            strLoggerPath = strLog;
        }

        public DataTable GetSyncDetails(string strConnectionString)
        {
            // No filter, so every process row is returned.
            return objDAL.GetDataTable(strConnectionString, "SELECT SyncProcess, LastUpdateAt FROM SyncDetails");
        }

        //Documents changed after the given date
        public DataTable GetFileDetails(string strConnectionString, DateTime dtUpdateDate)
        {
            // The date is bound to the ? parameter, and the comparison is strict, so a row updated
            // exactly at dtUpdateDate is left out.
            return objDAL.GetDataTable(strConnectionString, "SELECT DownloadFiles, UpdatedDate FROM FileDetails WHERE UpdatedDate > ?", dtUpdateDate);
        }
    }
}
