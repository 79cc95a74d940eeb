using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CorpStore.Tests
{
    public class PackageTests
    {
        const string PUBLISHER = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
        const string FAMILY_NAME = "TestApp_8wekyb3d8bbwe";

        static string manifest(string name, string displayName)
        {
            // Executable uses a Windows-style backslash path. The sandbox sets MONO_IOMAP=all,
            // which lets Mono resolve such paths on Unix.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<Package xmlns=\"http://schemas.microsoft.com/appx/manifest/foundation/windows10\">" +
                "<Identity Name=\"" + name + "\" Publisher=\"" + PUBLISHER + "\" Version=\"1.2.3.4\" />" +
                "<Properties><DisplayName>" + displayName + "</DisplayName></Properties>" +
                "<Applications><Application Id=\"Main\" Executable=\"bin\\run.sh\" /></Applications></Package>";
        }

        /// <summary>An appx whose application appends "started" to outFn.</summary>
        static string makeAppx(Sandbox box, string outFn)
        {
            var appxFn = Path.Combine(box.Dir, "share", "Test App.appx");
            Directory.CreateDirectory(Path.GetDirectoryName(appxFn));
            using (var zip = ZipFile.Open(appxFn, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("AppxManifest.xml").Open()))
                    writer.Write(manifest("TestApp", "Test App"));
                using (var writer = new StreamWriter(zip.CreateEntry("bin/run.sh").Open()))
                    writer.Write("#!/bin/sh\necho started >> \"" + outFn + "\"\n");
            }
            return appxFn;
        }

        [Fact]
        public void StartEnterpriseAppInstallsUpdatesMasterAndStarts()
        {
            using (var box = new Sandbox())
            {
                box.InstallCorpStore();
                box.Write(box.MasterCatalogFn, JObject.FromObject(new
                {
                    Groups = new[] { new { Name = "Tools", Applications = new[] { new { Name = "TestApp", FamilyName = FAMILY_NAME } } } }
                }).ToString());
                var outFn = Path.Combine(box.Dir, "out.txt");
                var appxFn = makeAppx(box, outFn);
                var installedFolder = Path.Combine(box.Data, "WindowsApps", FAMILY_NAME);

                // Name=value pairs as separate arguments. The appx must be unzipped into
                // installedFolder before its script can run.
                box.Server("startEnterpriseApp", "familyName=" + FAMILY_NAME, "appxFn=" + appxFn);
                // The app runs as a separate process, so WaitForFile polls for up to 10 s. Null
                // there fails the assertion.
                Assert.Equal("started\n", Sandbox.WaitForFile(outFn));
                Assert.True(File.Exists(Path.Combine(installedFolder, "bin", "run.sh")));
                var app = JObject.Parse(File.ReadAllText(box.MasterCatalogFn))["Groups"][0]["Applications"][0];
                Assert.Equal(installedFolder, (string)app["InstalledLocation"]);
                // Installing records a CreateDate on the app's master catalog entry as well as its
                // InstalledLocation.
                Assert.False(string.IsNullOrEmpty((string)app["CreateDate"]));

                File.Delete(outFn);
                // URI form with %22-quoted values. The package is already installed now, so no
                // install may be attempted before the launch.
                var output = box.Server("corpstore://startEnterpriseApp?familyName=" + FAMILY_NAME +
                    "&displayName=%22Test%20App%22&appxFn=%22" + Uri.EscapeDataString(appxFn) + "%22");
                Assert.Equal("started\n", Sandbox.WaitForFile(outFn));
                Assert.DoesNotContain("Attempting to install", output);

                File.Delete(outFn);
                Directory.Delete(installedFolder, true);
                // installOnly=1 must reinstall after the folder was deleted but not launch. The
                // one-second sleep gives a wrongly started script time to write before the check.
                box.Server("startEnterpriseApp", "familyName=" + FAMILY_NAME, "appxFn=" + appxFn, "installOnly=1");
                Assert.True(File.Exists(Path.Combine(installedFolder, "AppxManifest.xml")));
                Thread.Sleep(1000);
                Assert.False(File.Exists(outFn));
            }
        }

        [Fact]
        public void StartEnterpriseAppWithMissingAppxLogsInstallError()
        {
            using (var box = new Sandbox())
            {
                var output = box.Server("startEnterpriseApp", "familyName=" + FAMILY_NAME, "appxFn=" + Path.Combine(box.Dir, "missing.appx"));
                Assert.Contains("ERR! Detailed Error Text: Package file", output);
                Assert.Contains("missing.appx' does not exist", output);
                Assert.DoesNotContain("About to activate", output);
                Assert.False(Directory.Exists(Path.Combine(box.Data, "WindowsApps", FAMILY_NAME)));
            }
        }

        [Fact]
        public void StartStoreAppStartsTheInstalledAppByFamilyOrDisplayName()
        {
            using (var box = new Sandbox())
            {
                var outFn = Path.Combine(box.Dir, "out.txt");
                var folder = Path.Combine(box.Data, "WindowsApps", "Game_8wekyb3d8bbwe");
                box.Write(Path.Combine(folder, "AppxManifest.xml"), manifest("Game", "Space Game"));
                box.Write(Path.Combine(folder, "bin", "run.sh"), "#!/bin/sh\necho started >> \"" + outFn + "\"\n");

                // The family name is given in lower case yet must find the Game_8wekyb3d8bbwe
                // folder. The package is already installed, so storeID is only passed along.
                box.Server("startStoreApp", "familyName=game_8wekyb3d8bbwe", "storeID=8ece2571");
                Assert.Equal("started\n", Sandbox.WaitForFile(outFn));

                File.Delete(outFn);
                // The quoted display name is compared with the manifest's Properties/DisplayName,
                // "Space Game".
                var output = box.Server("startStoreApp", "displayName=\"Space Game\"", "storeID=8ece2571");
                Assert.Equal("started\n", Sandbox.WaitForFile(outFn));
                Assert.Contains("Started store app Space Game OK", output);
            }
        }
    }
}
