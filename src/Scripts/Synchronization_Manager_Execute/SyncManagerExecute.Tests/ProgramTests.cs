/*
 * Runs SyncManagerExecute.exe under mono as a child process and checks its exit code, its standard
 * output, the event log it writes into a per-instance temp folder, and the work table. Each test
 * instance gets new work and token GUIDs. Tests that check a stored status first insert the work
 * row with that token, then run the program, then read the status back through CEConnector using
 * the same token.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Npgsql;
using SyncManagerDatabase;
using SyncManagerDatabase.Framework.Enums;
using Xunit;

namespace SyncManagerExecute.Tests
{
    public class ProgramTests
    {
        private readonly Guid _work = Guid.NewGuid();
        private readonly Guid _token = Guid.NewGuid();
        private readonly string _eventLog = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string _output;

        private int Run(params object[] args)
        {
            // Arguments are joined with single spaces, so a value that contains a space splits
            // into two arguments, and bools pass as "True" or "False".
            ProcessStartInfo info = new ProcessStartInfo("mono", "SyncManagerExecute.exe " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Points Mono's event log at this test's own folder, which EventLogEntry later reads
            // files from.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + _eventLog;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit so that a full output pipe cannot
                // stall the child.
                _output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void InsertWork()
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["SyncManager"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO work (id, token) VALUES (@id, @token)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", _work);
                command.Parameters.AddWithValue("token", _token);
                command.ExecuteNonQuery();
            }
        }

        private string EventLogEntry()
        {
            return File.ReadAllText(Path.Combine(_eventLog, "Application", "1.log"));
        }

        [Theory]
        [InlineData("http://localhost/", WorkStatus.Succeeded)]
        [InlineData("ftp//bad", WorkStatus.Failed)]
        public void TrackedRunRecordsResult(string apiUrl, WorkStatus expected)
        {
            InsertWork();
            // With these six arguments, the exit code is 0 for both the good and the malformed
            // URL, so the job's result shows only in the stored status.
            Assert.Equal(0, Run(_work, apiUrl, _token, "SampleJob.dll", "SampleJob.SampleJob", true));
            Assert.Contains(apiUrl, _output);
            Assert.Equal(expected, CEConnector.GetWorkStatus(new CEConnector(_token), _work));
        }

        [Theory]
        [InlineData("http://localhost/", "SampleJob.SampleJob", 0)]
        [InlineData("ftp//bad", "SampleJob.SampleJob", 1)]
        [InlineData("http://localhost/", "SampleJob.Missing", 1)]
        public void QueueRunExitsWithResult(string apiUrl, string typeName, int expected)
        {
            // With a seventh argument, the result shows in the exit code instead: 0 when the job
            // succeeds, 1 when its URL is rejected or its type cannot be found.
            Assert.Equal(expected, Run(_work, apiUrl, _token, "SampleJob.dll", typeName, false, true));
        }

        [Fact]
        public void TooFewArgumentsPrintUsageAndLogError()
        {
            Run();
            Assert.Contains("Expects 6 arguments", _output);
            // EntryType 1 is Error in EventLogEntryType.
            Assert.Contains("EntryType: 1", EventLogEntry());
        }

        [Fact]
        public void UnloadableJobIsLoggedAndFailed()
        {
            InsertWork();
            Assert.Equal(0, Run(_work, "http://localhost/", _token, "Missing.dll", "SampleJob.SampleJob", false));
            Assert.Contains("DLLPath: Missing.dll" + Environment.NewLine + "Type Name: SampleJob.SampleJob", EventLogEntry());
            // Only one entry may be logged for the failed load.
            Assert.False(File.Exists(Path.Combine(_eventLog, "Application", "2.log")));
            Assert.Equal(WorkStatus.Failed, CEConnector.GetWorkStatus(new CEConnector(_token), _work));
        }
    }
}
