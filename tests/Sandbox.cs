using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace CorpStore.Tests
{
    /// <summary>
    /// A private copy of the built CorpStoreServer, run under Mono with its own XDG_DATA_HOME (its
    /// LocalApplicationData), as a user runs it.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        /// <summary>
        /// Used both as the installed package folder under WindowsApps and inside the LocalState
        /// path, so the two always agree.
        /// </summary>
        public const string STORE_FAMILY_NAME = "CorpStore_zykmbad61hv5m";
        static readonly string testDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// A new Guid per sandbox keeps tests that run side by side from sharing files.
        /// </summary>
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "corpstore-test-" + Guid.NewGuid().ToString("N"));
        public string ExeDir => Path.Combine(Dir, "bin");
        public string Data => Path.Combine(Dir, "data");
        public string LocalState => Path.Combine(Data, "Packages", STORE_FAMILY_NAME, "LocalState");
        public string MasterCatalogFn => Path.Combine(LocalState, "masterCatalog.json");
        public string AppSettingsFn => Path.Combine(ExeDir, "AppSettings.json");

        public Sandbox()
        {
            Directory.CreateDirectory(ExeDir);
            Directory.CreateDirectory(Data);
            foreach (var fn in new[] { "CorpStoreServer.exe", "Newtonsoft.Json.dll", "WindowsStandIn.dll" })
                File.Copy(Path.Combine(testDir, fn), Path.Combine(ExeDir, fn));
        }

        /// <summary>Installs the CorpStore app as the stand-in keeps installed packages.</summary>
        public void InstallCorpStore()
        {
            var folder = Path.Combine(Data, "WindowsApps", STORE_FAMILY_NAME);
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(testDir, "Package.appxmanifest"), Path.Combine(folder, "AppxManifest.xml"));
        }

        public string Write(string relativeFn, string text)
        {
            var fn = Path.Combine(Dir, relativeFn);
            Directory.CreateDirectory(Path.GetDirectoryName(fn));
            File.WriteAllText(fn, text);
            return fn;
        }

        /// <summary>A shell script that appends its arguments to outFn; it may be run directly.</summary>
        public string Script(string relativeFn, string outFn)
        {
            // The script echoes all its arguments joined by spaces, so "hello world" passed as one
            // argument is written as hello world.
            var fn = Write(relativeFn, "#!/bin/sh\necho \"$@\" >> \"" + outFn + "\"\n");
            Run("chmod", new[] { "+x", fn });
            return fn;
        }

        public string Server(params string[] args)
        {
            return Run("mono", new[] { Path.Combine(ExeDir, "CorpStoreServer.exe") }.Concat(args).ToArray());
        }

        public string Run(string program, string[] args, params string[] env)
        {
            // Each argument is wrapped in double quotes with inner quotes escaped as \", so
            // "args=hello world" stays one argument and displayName="Space Game" keeps its quotes.
            var startInfo = new ProcessStartInfo(program, string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                WorkingDirectory = Dir
            };
            // MONO_IOMAP=all makes Mono tolerate backslashes and case differences in paths, as
            // Windows would.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["XDG_DATA_HOME"] = Data;
            // env holds name, value pairs. A trailing name without a value is ignored.
            for (int i = 0; i + 1 < env.Length; i += 2)
                startInfo.EnvironmentVariables[env[i]] = env[i + 1];
            using (var p = Process.Start(startInfo))
            {
                var errors = new StringBuilder();
                // Stderr is read asynchronously while stdout is read to its end. Reading both this
                // way keeps a full pipe from blocking the child. Closing stdin makes any read of
                // input see end of file.
                p.ErrorDataReceived += (sender, e) => errors.AppendLine(e.Data);
                p.BeginErrorReadLine();
                p.StandardInput.Close();
                var output = p.StandardOutput.ReadToEnd();
                // ReadToEnd returns once stdout closes. The process then has 60 s to exit, or an
                // exception fails the test.
                Assert(p.WaitForExit(60000), "timed out: " + program);
                return output + errors;
            }
        }

        /// <summary>The file's text once a started program has written it; null after 10 s.</summary>
        public static string WaitForFile(string fn)
        {
            // 100 tries 100 ms apart gives 10 s. A file must also be non-empty, so one that was
            // just created but not yet written is not read.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(fn) && new FileInfo(fn).Length > 0)
                    return File.ReadAllText(fn);
                Thread.Sleep(100);
            }
            return null;
        }

        static void Assert(bool condition, string msg)
        {
            if (!condition)
                throw new Exception(msg);
        }

        public void Dispose()
        {
            // An IOException during cleanup is swallowed so it cannot fail a test that passed.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
