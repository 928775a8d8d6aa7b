using System.Data;
using System.Data.Odbc;

namespace DAL_MelronixClient
{
    public class DAL_MELRONIX
    {
        //Runs the query on the local database, each value bound to a ? parameter in order
        public DataTable GetDataTable(string strConnectionString, string strQuery, params object[] values)
        {
            using (OdbcConnection con = new OdbcConnection(strConnectionString))
            using (OdbcCommand cmd = new OdbcCommand(strQuery, con))
            {
                foreach (object value in values)
                    cmd.Parameters.AddWithValue("?", value);
                DataTable dt = new DataTable();
                new OdbcDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }
    }
}
