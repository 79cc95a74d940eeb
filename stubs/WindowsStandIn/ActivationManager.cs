// Stand-in for the shell's IApplicationActivationManager (a COM object on Windows): starts the
// Executable that an installed package's manifest names for an application id.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.ApplicationModel;

namespace ActivationManager
{
    [Flags]
    public enum ActivateOptions { None = 0 }

    public class ApplicationActivationManager
    {
        /// <summary>
        /// appUserModelId is "&lt;FamilyName&gt;!&lt;AppId&gt;"; throws when that package or application is
        /// not installed.
        /// </summary>
        public void ActivateApplication(string appUserModelId, string arguments, ActivateOptions options, out uint processId)
        {
            var parts = appUserModelId.Split('!');
            var folder = Path.Combine(Package.InstallRoot, parts[0]);
            var manifestFn = Path.Combine(folder, "AppxManifest.xml");
            if ((parts.Length != 2) || !File.Exists(manifestFn))
                throw new ArgumentException(string.Format("Package '{0}' is not installed", parts[0]));
            var application = XDocument.Load(manifestFn).Descendants()
                .FirstOrDefault(e => e.Name.LocalName == "Application" && (string)e.Attribute("Id") == parts[1]);
            if (application == null)
                throw new ArgumentException(string.Format("Package '{0}' has no application '{1}'", parts[0], parts[1]));

            var exe = Path.Combine(folder, ((string)application.Attribute("Executable")).Replace('\\', Path.DirectorySeparatorChar));
            var startInfo = new ProcessStartInfo(exe, arguments ?? "") { UseShellExecute = false, WorkingDirectory = folder };
            // an unzipped file has no run bit, so a script is started through the shell
            if (Path.DirectorySeparatorChar == '/' && isScript(exe))
            {
                startInfo.FileName = "/bin/sh";
                startInfo.Arguments = "\"" + exe + "\" " + arguments;
            }
            processId = (uint)Process.Start(startInfo).Id;
        }

        private static bool isScript(string fn)
        {
            var start = new byte[2];
            using (var stream = File.OpenRead(fn))
                stream.Read(start, 0, 2);
            return start[0] == '#' && start[1] == '!';
        }
    }
}
