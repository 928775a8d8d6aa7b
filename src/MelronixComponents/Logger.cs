using System;
using System.IO;

namespace MelronixComponents
{
    public static class Logger
    {
        //Appends a dated line with the text to the log file
        public static void LogText(string strText, string strLogPath)
        {
            File.AppendAllText(strLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " : " + strText + Environment.NewLine);
        }
    }
}
