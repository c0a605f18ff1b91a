/*
 * Opens and caches a SQL Server connection and fills DataSets from commands run on it.
 * setCredentials must be called first, because it builds the connection-string builder that every
 * open reads, and it drops any cached connection. openConnection adds the current server and
 * database names and turns a failed login into LoginFailedException. AttemptLogin reports that as
 * false and keeps a successful connection, which FillDataSet then reuses.
 */
using System.Data;
using System.Data.SqlClient;
using DBDiagnose;

namespace ReAllocateUPN
{
    internal sealed class SIMSDatabaseConnection
    {
        public enum EnumDatabaseContext { DatabaseContextSIMS }
        public enum EnumUserContext { SimsAdm }
        public enum EnumTimeout { TimeoutInfinite }
        public enum EnumRetainConnection { RetainConnectionCache }

        public string SIMSServerName;
        public string SIMSDatabaseName;
        private SqlConnectionStringBuilder credentials;
        private SqlConnection cachedConnection;

        public void setCredentials(string username, string password, SecurityModeEnum securityMode)
        {
            credentials = new SqlConnectionStringBuilder { IntegratedSecurity = securityMode == SecurityModeEnum.SecurityModeWindows };

            if (!credentials.IntegratedSecurity)
            {
                credentials.UserID = username;
                credentials.Password = password;
            }

            // Disposing and clearing the old connection makes the next FillDataSet open a new one
            // with these credentials instead of reusing the old login.
            cachedConnection?.Dispose();
            cachedConnection = null;
        }

        public bool AttemptLogin()
        {
            try
            {
                cachedConnection = openConnection();
                return true;
            }
            catch (LoginFailedException)
            {
                // Only SQL Server error 18456, login failed, is caught here. Any other
                // SqlException, such as one from an unreachable server, propagates to the caller.
                return false;
            }
        }

        private SqlConnection openConnection()
        {
            // The names are read on each open, so values changed after setCredentials still apply.
            credentials.DataSource = SIMSServerName;
            credentials.InitialCatalog = SIMSDatabaseName;
            SqlConnection connection = new SqlConnection(credentials.ConnectionString);

            try
            {
                connection.Open();
            }
            catch (SqlException e) when (e.Number == 18456)
            {
                throw new LoginFailedException();
            }

            return connection;
        }

        public DataSet FillDataSet(SqlCommand cmd, EnumDatabaseContext databaseContext, EnumUserContext userContext,
            EnumTimeout timeout, EnumRetainConnection retainConnection)
        {
            cmd.Connection = cachedConnection ?? (cachedConnection = openConnection());
            // A timeout of 0 lets the command run without a limit.
            cmd.CommandTimeout = 0;
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            return ds;
        }

        public DataSet FillDataSet(string script, EnumDatabaseContext databaseContext, EnumUserContext userContext,
            EnumTimeout timeout, EnumRetainConnection retainConnection)
        {
            return FillDataSet(new SqlCommand(script), databaseContext, userContext, timeout, retainConnection);
        }
    }
}
