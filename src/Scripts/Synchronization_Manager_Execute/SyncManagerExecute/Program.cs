/*
 * Loads a class from an assembly file named on the command line, creates an instance and calls its
 * Run method with the work id, API URL, token and verbose flag. A seventh argument chooses how the
 * outcome is reported. In queue mode only the process exit code carries it. Otherwise a
 * CEConnector built from the token records the work status as Running, then Failed or Succeeded,
 * and the process exits with 0.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using SyncManagerDatabase;

namespace SyncManagerExecute
{
    class Program
    {
        private static string _workid;
        private static string _apiurl;
        private static string _token;
        private static string _dllpath;
        private static string _typename;
        private static bool _verbose = false;
        private static bool _fromAzureQueue = false;
        /// <summary>
        /// Starts at 1 so queue mode reports failure unless Run returns true.
        /// </summary>
        private static int _exitCode = 1;
        private static CEConnector _connector;

        static void Main(string[] args)
        {
            // With too few arguments Main only prints and logs the usage text, then returns.
            if (args.Length < 6)
            {
                Console.WriteLine("Expects 6 arguments: [work id] [api url] [token] [dllpath] [typename] [verbose]");
                EventLog log1 = new EventLog();
                log1.Source = "Sync Manager Execute";
                log1.WriteEntry("Expects 6 arguments: [work id] [api url] [token] [dllpath] [typename] [verbose]", EventLogEntryType.Error);
            }
            else
            {
                Assembly loadedassembly = null;
                Type loaded = null;
                object instance = null;
                Object[] arguments = null;
                try
                {
                    _workid = args[0];
                    _apiurl = args[1];
                    _token = args[2];
                    _dllpath = args[3];
                    _typename = args[4];
                    if (args.Length > 5)
                        _verbose = Convert.ToBoolean(args[5]);
                    if (args.Length > 6)
                        _fromAzureQueue = Convert.ToBoolean(args[6]);

                    // The token must parse as a Guid here; if it doesn't, the catch below runs
                    // with no connector.
                    if (!_fromAzureQueue)
                        _connector = new CEConnector(Guid.Parse(_token));

                    loadedassembly = Assembly.LoadFrom(_dllpath);
                    // Loading every type up front makes a broken assembly throw inside this try
                    // block rather than later.
                    loadedassembly.GetTypes();
                    // An unknown type name gives null, which makes CreateInstance throw into the
                    // catch; the type also needs a public parameterless constructor.
                    loaded = loadedassembly.GetType(_typename);
                    instance = Activator.CreateInstance(loaded);
                    // Order and types must match Run's parameters: three strings, then a bool.
                    arguments = new object[4] { _workid, _apiurl, _token, _verbose };
                }
                catch (Exception e)
                {
                    EventLog log = new EventLog();
                    log.Source = "Sync Manager Execute";
                    log.WriteEntry("DLLPath: " + _dllpath + Environment.NewLine + "Type Name: " + _typename + Environment.NewLine + e.Message + "\r\n" + e.StackTrace, EventLogEntryType.Error);
                    // The connector is null in queue mode, or when token parsing failed, so no
                    // status can be written then.
                    if (_connector != null)
                        CEConnector.UpdateWorkStatus(_connector, Guid.Parse(_workid), SyncManagerDatabase.Framework.Enums.WorkStatus.Failed);
                    // Exiting here keeps the code below from running with no instance; queue mode
                    // exits with 1.
                    Environment.Exit(_fromAzureQueue ? _exitCode : 0);
                }
                if (!_fromAzureQueue)
                    CEConnector.UpdateWorkStatus(_connector, Guid.Parse(_workid), SyncManagerDatabase.Framework.Enums.WorkStatus.Running);

                try
                {
                    // A return value that isn't a bool throws on the cast, and the catch below
                    // treats that as a failure.
                    bool succeeded = (bool)loaded.InvokeMember("Run",
                        BindingFlags.InvokeMethod, null,
                        instance,
                        arguments);
                    if (!succeeded)
                        if (_fromAzureQueue)
                            _exitCode = 1;
                        else
                            CEConnector.UpdateWorkStatus(_connector, Guid.Parse(_workid), SyncManagerDatabase.Framework.Enums.WorkStatus.Failed);
                    if (succeeded && _fromAzureQueue)
                        _exitCode = 0;
                    if (succeeded && !_fromAzureQueue)
                        if (CEConnector.GetWorkStatus(_connector, Guid.Parse(_workid)) == SyncManagerDatabase.Framework.Enums.WorkStatus.Running)
                        {
                            CEConnector.UpdateWorkStatus(_connector, Guid.Parse(_workid), SyncManagerDatabase.Framework.Enums.WorkStatus.Succeeded);
                        }
                }
                catch (Exception e)
                {
                    if (_fromAzureQueue)
                        _exitCode = 1;
                    else
                    {
                        CEConnector.UpdateWorkStatus(_connector, Guid.Parse(_workid), SyncManagerDatabase.Framework.Enums.WorkStatus.Failed);
                        EventLog log = new EventLog();
                        log.Source = "Sync Manager Execute";
                        log.WriteEntry(e.Message + "\r\n" + e.StackTrace, EventLogEntryType.Error);
                    }
                }
                // Outside queue mode the exit code is always 0; the result is reported only
                // through the work status.
                if (_fromAzureQueue)
                    Environment.Exit(_exitCode);
                else
                    Environment.Exit(0);
            }
        }
    }
}
