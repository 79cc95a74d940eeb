using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace CorpStoreServer
{
    public static class GenLib
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();

        /// <summary>
        /// The value of name, or "" when absent; one pair of surrounding double quotes is removed,
        /// so exeName="c:\x.exe" gives c:\x.exe.
        /// </summary>
        public static string GetParm(NameValueCollection parms, string name)
        {
            var value = parms.Get(name) ?? "";
            if ((value.Length >= 2) && value.StartsWith("\"") && value.EndsWith("\""))
                value = value.Substring(1, value.Length - 2);
            return value;
        }

        /// <summary>
        /// Gives a program started without a console (as by a corpstore: link) a console window on
        /// Windows; elsewhere the program already writes to its terminal.
        /// </summary>
        public static void ShowConsoleWindow()
        {
            if ((Environment.OSVersion.Platform == PlatformID.Win32NT) && (GetConsoleWindow() == IntPtr.Zero))
                AllocConsole();
        }

        public static string AppExePath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string AppExeVer()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string ExpandEnvironmentVars(string s, out string errInfo)
        {
            errInfo = "";
            try
            {
                return Environment.ExpandEnvironmentVariables(s);
            }
            catch (Exception exc)
            {
                errInfo = string.Format("Cannot expand environment variables in '{0}': {1}", s, exc.Message);
            }
            return s;
        }

        /// <summary>
        /// The SHA-256 of the file's bytes as hex, or "" with errInfo when it cannot be read.
        /// </summary>
        public static string GetFileHash(string fn, out string errInfo)
        {
            errInfo = "";
            try
            {
                using (var sha = SHA256.Create())
                using (var stream = File.OpenRead(fn))
                {
                    return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
                }
            }
            catch (Exception exc)
            {
                errInfo = string.Format("Cannot get hash of file '{0}': {1}", fn, exc.Message);
            }
            return "";
        }

        /// <summary>
        /// The name/value pairs of the URI's query, %-decoded.
        /// </summary>
        public static NameValueCollection ParseQuery(this UriBuilder uriBuilder)
        {
            return HttpUtility.ParseQueryString(uriBuilder.Query.TrimStart('?'));
        }

        #region packages
        public static Package FindPackageByFamilyName(string familyName)
        {
            return new PackageManager().FindPackagesForUser("")
                .FirstOrDefault(p => p.Id.FamilyName.Equals(familyName, StringComparison.OrdinalIgnoreCase));
        }

        public static Package FindPackageByDisplayName(string displayName)
        {
            return new PackageManager().FindPackagesForUser("")
                .FirstOrDefault(p => string.Equals(p.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// identity is the Id of the Application in the package's manifest, version is
        /// "Major.Minor.Build.Revision"; false with errInfo for a null package or an unreadable
        /// manifest.
        /// </summary>
        public static bool GetPackageDetails(Package package, out string identity, out string version, out string errInfo)
        {
            identity = "";
            version = "";
            errInfo = "";
            try
            {
                if (package == null)
                {
                    errInfo = "No package given";
                    return false;
                }
                var ver = package.Id.Version;
                version = string.Format("{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision);
                var manifest = XDocument.Load(Path.Combine(package.InstalledLocation.Path, "AppxManifest.xml"));
                identity = manifest.Descendants().First(e => e.Name.LocalName == "Application").Attribute("Id").Value;
                return true;
            }
            catch (Exception exc)
            {
                errInfo = string.Format("Cannot read the manifest of package '{0}': {1}", package.Id.FamilyName, exc.Message);
            }
            return false;
        }
        #endregion
    }
}
