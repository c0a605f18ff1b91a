/*
 * Tests DiagnosisProcess against a python3 sqlserver.py process started from the test output
 * folder. xUnit creates a new instance for each test, so each test gets its own temporary working
 * folder and server process. Each test is also already logged in as sa. Dispose kills the server
 * and deletes the folder, and messages the process reports are collected in a list for assertions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ReAllocateUPN
{
    public class DiagnosisProcessTests : IDisposable
    {
        private string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private DiagnosisProcess process = new DiagnosisProcess();
        private List<string> messages = new List<string>();
        private string n = Environment.NewLine;
        private Process server;

        public DiagnosisProcessTests()
        {
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sqlserver.py") + "\" 0 sa secret")
                { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the server prints its first line, and the sixth
            // space-separated word is taken as the server name.
            process.ServerName = server.StandardOutput.ReadLine().Split(' ')[5];
            process.DatabaseName = "school";
            process.MessageDelegate = messages.Add;
            Assert.True(process.AttemptDatabaseLogin("sa", "secret", SecurityModeEnum.SecurityModeSQLServer));
        }

        public void Dispose()
        {
            // The server is killed before the delete because the folder is its working directory.
            server.Kill();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void LoginIsRefusedForAWrongPassword()
        {
            Assert.False(process.AttemptDatabaseLogin("sa", "wrong", SecurityModeEnum.SecurityModeSQLServer));
        }

        [Fact]
        public void ScriptReturnsTheRowsItSelects()
        {
            Assert.Equal("B2", process.ExecuteScriptToDataSet("select 'A1' upn union select 'B2'").Tables[0].Rows[1][0]);
        }

        [Fact]
        public void ServerInformationShowsTheNewestSchemaVersion()
        {
            process.ExecuteScriptToDataSet("create table sims.db_version_info as select '7.2' schema_version, '2025-09-01' schema_date " +
                "union select '7.1', '2024-09-01'");
            process.GetServerInformation();
            // Exactly two messages are expected: the padded table showing 7.2, the newer of the
            // two inserted rows, and then an empty string.
            Assert.Equal(new[] { "Server Information" + n + "==================" + n + n +
                "Edition  Version Level Engine   SIMS Schema Version " + n +
                "-------  ------- ----- ------   ------------------- " + n +
                "Stand-in 1.0     RTM   Standard 7.2                 " + n + n, "" }, messages);
        }
    }
}
