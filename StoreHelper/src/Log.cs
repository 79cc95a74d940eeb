using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.Storage;

namespace StoreHelper {
    public sealed class Log {
        private string _logFn;
        private StorageFile _logFile;
        private bool _initialized = false;
        private string _errStr = "";
        public string errStr { get { return _errStr; } }
        private long _numLinesSoFar = 0;
        private long _maxLinesPerFile;
        public async Task<bool> initAsync(string logFn, bool appendToExisting, long maxLinesPerFile = 5000) {
            _errStr = "";
            _maxLinesPerFile = maxLinesPerFile;
            try {
                // Names that already end in .log in any letter case are kept as given; the
                // backup name below swaps that extension for .bak.
                if (!logFn.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
                    logFn += ".log";
                _logFn = logFn;

                StorageFolder localFolder = ApplicationData.Current.LocalFolder;

                // Without append, any old log is moved to the .bak name, replacing a previous
                // backup, and counting starts again; with append, counting starts from the lines
                // already in the file.
                if (!appendToExisting && await GenLib.FileExistsAsync(localFolder, logFn)) {
                    string backFn = System.IO.Path.ChangeExtension(logFn, ".bak");
                    await GenLib.MoveFileAsync(localFolder, logFn, localFolder, backFn, NameCollisionOption.ReplaceExisting);
                    _numLinesSoFar = 0;
                }
                else {
                    //set _numLinesSoFar by reading the log file
                    _numLinesSoFar = await GenLib.CountLines(localFolder, logFn);
                }

                // ReplaceExisting gives an empty file when not appending; OpenIfExists keeps the
                // old lines so the count read above stays accurate.
                _logFile = await localFolder.CreateFileAsync(logFn, appendToExisting ? CreationCollisionOption.OpenIfExists : CreationCollisionOption.ReplaceExisting);
                _initialized = true;
                logInfo("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
            }
            catch (Exception exc) {
                _errStr = "Unhandled exception while initializing log system: " + exc.Message;
            }
            return _initialized;
        }

        /// <summary>
        /// Runs without being awaited, so lines written during the rename may still reach the old
        /// file; the counter is reset first so those lines start no second rotation. Appends then
        /// go to the .log name again, a new empty file once the rename has moved the old one.
        /// </summary>
        private async void rotateFilesAsync() {
            string backFn = System.IO.Path.ChangeExtension(_logFn, ".bak");
            _numLinesSoFar = 0;
            await GenLib.RenameFileAsync(ApplicationData.Current.LocalFolder, _logFn, backFn, NameCollisionOption.ReplaceExisting);
            _logFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(_logFn, CreationCollisionOption.OpenIfExists);
        }

        public void shutdown() {
            if (_initialized) {
                logInfo("^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
            }
            _initialized = false;
        }

        public event Action<string> OnLogEntry;

        public void logInfo(string msg, params object[] parms) { writeToFileAsync("INFO", msg, parms); }
        public void logErr(string msg, params object[] parms) { writeToFileAsync("ERR!", msg, parms); }
        /// <summary>
        /// Lines look like "07 14:03:22.512 INFO text"; msg is a format string, so literal braces
        /// in it must be doubled.
        /// </summary>
        private async void writeToFileAsync(string logType, string msg, params object[] parms) {
            var datestr = DateTime.Now.ToString("dd HH:mm:ss.fff");
            string line = string.Format("{0} {1} {2}", datestr, logType, string.Format(msg, parms));
            OnLogEntry?.Invoke(line);
            Debug.WriteLine(line);
            if (_initialized) {
                await GenLib.AppendLinesToFileAsync(_logFile, new List<string> { line });
            }
            // The counter also grows before init and after shutdown, but rotation only happens
            // while initialized; with the default limit, rotation comes at line 5000.
            _numLinesSoFar++;
            if (_initialized && _numLinesSoFar >= _maxLinesPerFile) rotateFilesAsync();
        }
    }
}
