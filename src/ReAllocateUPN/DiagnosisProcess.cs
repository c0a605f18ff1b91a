/*
 * Runs diagnostic queries against a SIMS database through the one SIMSDatabaseConnection each
 * instance owns, and turns the results into text. The server and database names are written into
 * that connection, and credentials reach it only through AttemptDatabaseLogin.
 * GetServerInformation fetches server and schema details into a DataSet and hands it to
 * processDataSet. processDataSet formats every table as fixed-width columns and sends the text to
 * MessageDelegate. ExecuteScriptToDataSet runs any script with the same options and returns the
 * raw DataSet instead.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace ReAllocateUPN
{
    internal sealed class DiagnosisProcess
    {
        /// <summary>
        /// Every method here uses this connection, and Connection exposes the same instance, so
        /// changes made through it affect later queries.
        /// </summary>
        private SIMSDatabaseConnection simsDatabaseConnection = new SIMSDatabaseConnection();

        public SIMSDatabaseConnection Connection
        {
            get { return simsDatabaseConnection; }
        }

        /// <summary>
        /// Receives formatted output; when it is null, processDataSet produces nothing.
        /// </summary>
        public OutputDelegate MessageDelegate = null;

        /// <summary>
        /// These setters are write-only and pass the value straight to the connection, keeping no
        /// local copy.
        /// </summary>
        public string ServerName
        {
            set
            {
                simsDatabaseConnection.SIMSServerName = value;
            }
        }

        public string DatabaseName
        {
            set
            {
                simsDatabaseConnection.SIMSDatabaseName = value;
            }
        }

        /// <summary>
        /// Credentials are set first so that AttemptLogin uses them, and its result is returned
        /// unchanged.
        /// </summary>
        public bool AttemptDatabaseLogin(string username, string password, SecurityModeEnum securityMode)
        {
            simsDatabaseConnection.setCredentials(username, password, securityMode);

            return simsDatabaseConnection.AttemptLogin();
        }

        public void GetServerInformation()
        {
            // EngineEdition 1, 2 and 3 map to names and any other value maps to 'Unknown'; the
            // schema version comes from the db_version_info rows with the latest schema_date, so a
            // tie yields several rows.
            SqlCommand cmd = new SqlCommand(@"select serverproperty('Edition') Edition, serverproperty('ProductVersion') [Version], serverproperty('ProductLevel') [Level], 
              case serverproperty('EngineEdition')
                 when 1 then 'Personal or Desktop Engine (MSDE 2000)'
                 when 2 then 'Standard'
                 when 3 then 'Enterprise'
                 else 'Unknown'
               end as Engine,
               schema_version [SIMS Schema Version] from sims.db_version_info
               where	schema_date = 	(select max(schema_date) from sims.db_version_info)");

            DataSet ds = simsDatabaseConnection.FillDataSet(cmd, SIMSDatabaseConnection.EnumDatabaseContext.DatabaseContextSIMS, SIMSDatabaseConnection.EnumUserContext.SimsAdm,
                SIMSDatabaseConnection.EnumTimeout.TimeoutInfinite, SIMSDatabaseConnection.EnumRetainConnection.RetainConnectionCache);

            processDataSet(ds, "Server Information");
        }

        /// <summary>
        /// Output starts with the title, underlined with '=' to the same length, followed by a
        /// blank line.
        /// </summary>
        private void processDataSet(DataSet ds, string scriptFileName)
        {
            if (MessageDelegate != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(scriptFileName + Environment.NewLine + "".PadRight(scriptFileName.Length, '=') + Environment.NewLine +
                      Environment.NewLine);

                foreach (DataTable dt in ds.Tables)
                {
                    // Widths are computed before anything is written, so headers, dashes and cells
                    // line up.
                    int[] pad = new int[dt.Columns.Count];

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        foreach (DataRow dr in dt.Rows)
                        {
                            pad[i] = Math.Max(pad[i], dr[i].ToString().Length);
                        }

                        // Width is the longest cell or header plus one spacing character; for
                        // example, header 'Edition' (7) with value 'Standard Edition' (16) gives
                        // 17. DBNull cells count as empty text.
                        pad[i] = Math.Max(pad[i], dt.Columns[i].ColumnName.Length) + 1;
                    }

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sb.Append(dt.Columns[i].ColumnName.PadRight(pad[i], ' '));
                    }

                    sb.Append(Environment.NewLine);

                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // Dashes span only the header name's length, and spaces fill the rest of
                        // the column.
                        sb.Append("".PadRight(dt.Columns[i].ColumnName.Length, '-').PadRight(pad[i], ' '));
                    }

                    sb.Append(Environment.NewLine);

                    foreach (DataRow dr in dt.Rows)
                    {
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            sb.Append(dr[i].ToString().PadRight(pad[i], ' '));
                        }

                        sb.Append(Environment.NewLine);
                    }

                    // Blank line between tables.
                    sb.Append(Environment.NewLine);
                }

                // All tables go out in a single call, followed by a separate empty message.
                MessageDelegate(sb.ToString());

                MessageDelegate("");
            }
        }

        /// <summary>
        /// Uses the same context, user, timeout and retention options as GetServerInformation but
        /// skips formatting.
        /// </summary>
        public DataSet ExecuteScriptToDataSet(string script)
        {
            return simsDatabaseConnection.FillDataSet(script, SIMSDatabaseConnection.EnumDatabaseContext.DatabaseContextSIMS, 
                SIMSDatabaseConnection.EnumUserContext.SimsAdm, SIMSDatabaseConnection.EnumTimeout.TimeoutInfinite,
                SIMSDatabaseConnection.EnumRetainConnection.RetainConnectionCache);
        }
    }
}
