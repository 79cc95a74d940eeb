using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Security.Principal;

namespace CorpStoreServer
{
    public class Main
    {
        /// <summary>
        /// Settings path is the folder from GenLib.AppExePath plus a backslash and
        /// AppSettings.json, so the settings sit beside the executable; the same path appears in
        /// the setCommonCatalog messages.
        /// </summary>
        private string APPSETTINGS_FN = 
                string.Format("{0}\\AppSettings.json", 
                GenLib.AppExePath());
        private Log log = new Log();
        private AppSettings appSettings = new AppSettings();
        private const string STORE_PROTOCOL = "corpstore";
        /// <summary>
        /// Public so StartEnterpriseApp can find the installed CorpStore package and build the path
        /// to its masterCatalog.json.
        /// </summary>
        public const string STORE_FAMILY_NAME = "CorpStore_zykmbad61hv5m";

        /// <summary>
        /// Steps run in a fixed order: parse, optional console, log init, settings init, dispatch,
        /// log shutdown. Each runs only if the one before succeeded, and failures before the log is
        /// ready go to Debug output.
        /// </summary>
        public void Run(string[] args)
        {
            Enums.eTask task;
            string errInfo;
            bool consoleShown = false;
            NameValueCollection parms;

            // False both for a bad command line and for a lone "?", which has already printed the
            // syntax; the else-if at the bottom tells these apart.
            if (processCommandLine(args, out task, out parms))
            {
                // show console window now if task is startWin32App and no mode=quiet
                if ((task == Enums.eTask.startWin32App) && 
                    (!GenLib.GetParm(parms, "mode").Equals("quiet")))
                {
                    GenLib.ShowConsoleWindow();
                    consoleShown = true;
                }

                // Log goes to %LOCALAPPDATA%\CorpStoreServer\CorpStoreServer.log;
                // SpecialFolderOption.Create makes GetFolderPath create the local application data
                // folder itself if it is missing.
                string fn = 
                    string.Format("{0}\\CorpStoreServer\\CorpStoreServer.log", 
                    System.Environment.GetFolderPath(
                    System.Environment.SpecialFolder.LocalApplicationData, 
                    System.Environment.SpecialFolderOption.Create));
                // Shutdown further down is reached only on this success path, so a failed Init is
                // never shut down.
                if (log.Init(fn, true, out errInfo))
                {
                    // init our appsettings
                    if (appSettings.Init(APPSETTINGS_FN, log))
                    {
                        logInfo("After log init.  Current Version = {0}, Current user context = {1}",
                            GenLib.AppExeVer(), 
                            WindowsIdentity.GetCurrent().Name);
                        // Every task class gets the same log and parameter collection; the two
                        // catalog tasks also receive the loaded settings, and updateMasterCatalog
                        // gets an extra true flag.
                        switch (task)
                        {
                            case Enums.eTask.startWin32App:
                                var startWin32App = new StartWin32App();
                                startWin32App.Run(log, parms);
                                break;
                            case Enums.eTask.startStoreApp:
                                var startStoreApp = new StartStoreApp();
                                startStoreApp.Run(log, parms);
                                break;
                            case Enums.eTask.startEnterpriseApp:
                                var startEnterpriseApp = new StartEnterpriseApp();
                                startEnterpriseApp.Run(log, parms);
                                break;
                            case Enums.eTask.updateMasterCatalog:
                                var updateMasterCatalog = new UpdateMasterCatalog();
                                updateMasterCatalog.Run(log, parms, appSettings, true);
                                break;
                            case Enums.eTask.checkCommonCatalog:
                                var checkCommonCatalog = new CheckCommonCatalog();
                                checkCommonCatalog.Run(log, parms, appSettings);
                                break;
                            // commonCatalogFn is required, and because links strip that key, only
                            // a typed command such as "setCommonCatalog
                            // commonCatalogFn=%USERPROFILE%\cat.json" reaches the update branch.
                            case Enums.eTask.setCommonCatalog:
                                logInfo("SetCommonCatalog action has started");
                                var commonCatalogFn = GenLib.GetParm(parms, "commonCatalogFn");
                                if (!string.IsNullOrEmpty(commonCatalogFn))
                                {
                                    logInfo("commonCatalogFn parameter was passed to init - " +
                                        "updating our appSettings with new fn '{0}'",
                                        commonCatalogFn);

                                    // update appSettings with this new commonCatalogFn
                                    commonCatalogFn = 
                                        GenLib.ExpandEnvironmentVars(commonCatalogFn, 
                                        out errInfo);
                                    // The expanded path, not the raw one, is stored, so
                                    // %USERPROFILE%\cat.json is saved as the full path under the
                                    // user's profile and variables are resolved once, here.
                                    appSettings.CommonCatalogFn = commonCatalogFn;
                                    logInfo("CommonCatalogFn after expansion is '{0}'", 
                                        commonCatalogFn);
                                    // The hash of the file at that path is stored with the name,
                                    // so both are written together by the Save below.
                                    appSettings.LastCatalogChecksum = 
                                        GenLib.GetFileHash(commonCatalogFn, out errInfo);
                                    logInfo("current file hash for commonCatalog = '{0}'",
                                        appSettings.LastCatalogChecksum);

                                    // save back to appSetttings file so next time it gets it
                                    if (appSettings.Save())
                                    {
                                        logInfo("Updated {0} with new commonCatalogFn '{1}' Ok", 
                                            APPSETTINGS_FN, 
                                            commonCatalogFn);
                                    }
                                    else
                                    {
                                        logErr("Error updating {0} with passed in commonCatalogFn: {1}",
                                            APPSETTINGS_FN, 
                                            appSettings.lastErrStr());
                                    }
                                }
                                else
                                {
                                    // A typed setCommonCatalog without commonCatalogFn, or any
                                    // link asking for this task, ends here with nothing changed.
                                    logInfo("commonCatalogFn is a required parameter but not passed in - " + 
                                        "cannot set");
                                }
                                break;
                            default:
                                log.LogErr("Unsupported task provided");
                                break;
                        }
                    }
                    else
                    {
                        logErr("Error initializing app settings - cannot continue: {0}", 
                            appSettings.lastErrStr());
                    }
                    log.Shutdown();
                }
                else
                {
                    Debug.WriteLine(string.Format("Error initializing logger: {0}", errInfo));
                }
            }
            else if ((args.Length != 1) || (args[0] != "?"))
            {
                // Reached when parsing returned false for any reason except a lone "?", e.g. "foo
                // x=1" or an exception; no log exists yet, so the message goes to Debug only.
                Debug.WriteLine("Error parsing command line arguments.  Ignoring request");
            }
        }

        private bool processCommandLine(string[] args, 
                out Enums.eTask taskToRun, out NameValueCollection parms)
        {
            var retVal = false;
            taskToRun = Enums.eTask.unknown;
            parms = new NameValueCollection();

            try
            {
                logInfo("Num args passed = {0}", args.Length);
                if (args.Length >= 1)
                {
                    logInfo("Arg 0 = '{0}'", args[0]);
                    var taskStr = "";

                    // a URI - how we are started workson win 10 if someone clicks a corpStore link
                    string protStr = STORE_PROTOCOL + "://";
                    if (args[0].StartsWith(protStr, 
                        StringComparison.OrdinalIgnoreCase))
                    {
                        UriBuilder corpStoreUri = new UriBuilder(args[0]);
                        parms = corpStoreUri.ParseQuery();
                        // a link names no common catalog; only a typed command sets or picks one
                        parms.Remove("commonCatalogFn");
                        logInfo("Number of parms found on query line = {0}", parms.Count);
                        // Case in the host does not matter because nameToTask compares upper-cased
                        // names.
                        taskStr = corpStoreUri.Host;
                        retVal = nameToTask(taskStr, out taskToRun);
                    }
                    else
                    {
                        // no URI found - assume we just want to start certain task
                        parms = new NameValueCollection();
                        taskStr = args[0];
                        // A lone "?" only prints the syntax: retVal stays false and the fallback
                        // below is skipped, so nothing runs.
                        if (taskStr == "?")
                        {
                            showSyntax();
                        }
                        else
                        {
                            // process any more parms passed...
                            for (int i = 1; i < args.Length; i++)
                            {
                                // Only arguments splitting into exactly two parts are kept:
                                // "exeName=c:\x.exe" is accepted, while "args=-a=1" (three parts)
                                // or "verbose" (one part) are logged and ignored. Add keeps
                                // repeated keys as several values under one name.
                                var parmParts = args[i].Split('=');
                                if (parmParts.Length == 2)
                                {
                                    logInfo("Parsed command line parm {0} with value {1}",
                                        parmParts[0], parmParts[1]);
                                    parms.Add(parmParts[0], parmParts[1]);
                                }
                                else
                                {
                                    logErr("Ignoring part {0} since it does not contain an '='; " + 
                                        "part = '{1}'",
                                        i, args[i]);
                                }
                            }
                            retVal = nameToTask(taskStr, out taskToRun);
                        }
                    }
                }
                
                // if we did not find any parm to identify task to do, then just update
                // the master catalog since this won't hurt anything and will help keep
                // system up to date
                if ((taskToRun == Enums.eTask.unknown) &&
                    (parms.Count == 0) &&
                    ((args.Length == 0) || (args[0] != "?")))
                {
                    // The fallback needs an unknown task, no parameters and no "?". Traced: no
                    // arguments gives updateMasterCatalog; "foo" also gives it and returns true
                    // though nameToTask failed; "foo x=1" has one parameter, so false stays.
                    logInfo("No parms found - assuming we want to rebuild master catalog");
                    taskToRun = Enums.eTask.updateMasterCatalog;
                    retVal = true;
                }
            }
            catch (Exception exc)
            {
                logErr("Unhandled exception in processCommandLine: {0}", exc.Message);
            }

            return retVal;
        }

        private void showSyntax()
        {
            logInfo("\n\n\nCorpStoreServer Syntax:\n" +
                "-----------------------\n" +
                "CorpStoreServer [startWin32App exeName=<full path to win32 exe> [args=\"<optional arguments>\"]] | \n" +
                "                [startEnterpriseApp familyName=<Package Family Name>|displayName=<package Display Name> appxFn=<full path to *.appx file>] | \n" +
                "                [startStoreApp familyName=<Package Family Name>|displayName=<package Display Name> storeID=<store GUID from Windows Store share charm>] \n" +
                "                [updateMasterCatalog commonCatalogFn=<full path to common catalog json file>] \n" +
                "                [setCommonCatalog commonCatalogFn=<full path to common catalog json file>] \n" +
                "\nExamples:\n" +
                "---------\n" +
                "CorpStoreServer startWin32App exeName=\"c:\\windows\\system32\\notepad.exe\" \n" +
                "CorpStoreServer startEnterpriseApp familyName= CorpStore_zykmbad61hv5m appxFn=\"c:\\corpStore.appx\" \n" +
                "CorpStoreServer startStoreApp displayName=\"Angry Birds Space\" storeID=\"8ece2571-91e0-4f2f-b7e5-b0b7944ced2d\" \n" +
                    "CorpStoreServer updateMasterCatalog commonCatalogFn=commonCatalog.json"
                );
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper, so "updatemastercatalog" maps to
        /// updateMasterCatalog; any other name returns false with task left unknown.
        /// </summary>
        private bool nameToTask(string taskName, out Enums.eTask task)
        {
            var retVal = true;
            task = Enums.eTask.unknown;

            switch (taskName.ToUpper())
            {
                case "STARTWIN32APP":
                    task = Enums.eTask.startWin32App;
                    break;
                case "STARTSTOREAPP":
                    task = Enums.eTask.startStoreApp;
                    break;
                case "STARTENTERPRISEAPP":
                    task = Enums.eTask.startEnterpriseApp;
                    break;
                case "UPDATEMASTERCATALOG":
                    task = Enums.eTask.updateMasterCatalog;
                    break;
                case "SETCOMMONCATALOG":
                    task = Enums.eTask.setCommonCatalog;
                    break;
                case "CHECKCOMMONCATALOG":
                    task = Enums.eTask.checkCommonCatalog;
                    break;
                default:
                    retVal = false;
                    break;
            }
            return retVal;
        }

        private void logInfo(string msg, params object[] parms)
        {
            if (log != null)
                log.LogInfo(msg, parms);
        }

        private void logErr(string msg, params object[] parms)
        {
            if (log != null)
                log.LogErr(msg, parms);
        }
    }
}
