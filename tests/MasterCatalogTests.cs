/*
 * Builds a sample common catalog inside a sandbox and drives CorpStoreServer's catalog commands.
 * It then reads back the master catalog, the copied images, the toast files and AppSettings.json
 * that the server writes. The server finds its LocalState folder only when the CorpStore package
 * is installed through box.InstallCorpStore. Without it, or when the catalog is not valid JSON,
 * nothing may be written. A second build after adding an app checks that only new apps get toast
 * XML. checkCommonCatalog compares the stored checksum to decide whether to rebuild.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CorpStore.Tests
{
    public class MasterCatalogTests
    {
        const string CALC_FAMILY_NAME = "Calc_8wekyb3d8bbwe";

        /// <summary>
        /// A common catalog with two groups: a featured win32 app whose exe exists (one of its
        /// images missing), an installed package and a featured enterprise app not installed.
        /// </summary>
        static JObject makeCatalog(Sandbox box)
        {
            // Image names in the catalog are relative to the catalog's own folder (share), as the
            // expected copies show. images/missing.png exists nowhere, so the server must report
            // it.
            box.Write("share/images/editor_logo.png", "logo");
            box.Write("share/images/editor_splash.png", "splash");
            box.Write("share/images/editor_shot.png", "shot");
            var calcFolder = Path.Combine(box.Data, "WindowsApps", CALC_FAMILY_NAME);
            box.Write(Path.Combine(calcFolder, "AppxManifest.xml"),
                "<Package><Identity Name=\"Calc\" Version=\"1.0.0.0\" /><Applications><Application Id=\"App\" Executable=\"calc.sh\" /></Applications></Package>");
            return JObject.FromObject(new
            {
                Settings = new { corpStoreTitle = "Contoso Store" },
                Groups = new object[]
                {
                    new
                    {
                        Name = "Tools",
                        Description = "Everyday tools",
                        Applications = new object[]
                        {
                            new
                            {
                                // Write returns the absolute path, so ExeName names a file that
                                // exists. The test later expects that same path as the app's
                                // InstalledLocation.
                                Name = "Editor", DisplayName = "Text Editor", ExeName = box.Write("tools/editor.sh", "#!/bin/sh\n"),
                                IsFeatured = true, Features = new[] { "Fast" }, Args = "-n",
                                LogoFn = "images/editor_logo.png", SplashScreenFn = "images/editor_splash.png",
                                Screenshots = new[] { new { Filename = "images/editor_shot.png" }, new { Filename = "images/missing.png" } }
                            },
                            new { Name = "Calc", DisplayName = "Calculator", FamilyName = CALC_FAMILY_NAME }
                        }
                    },
                    new
                    {
                        Name = "Office",
                        Applications = new object[]
                        {
                            new { Name = "Notes", DisplayName = "Notes", FamilyName = "Notes_8wekyb3d8bbwe", AppxFn = "notes.appx", IsFeatured = true }
                        }
                    }
                }
            });
        }

        static JToken app(JObject catalog, string name)
        {
            // Single throws unless exactly one app has the name across all groups, so app names
            // must stay unique in the sample.
            return catalog["Groups"].SelectMany(g => g["Applications"]).Single(a => (string)a["Name"] == name);
        }

        [Fact]
        public void UpdateMasterCatalogBuildsCatalogImagesAndToasts()
        {
            using (var box = new Sandbox())
            {
                box.InstallCorpStore();
                var catalog = makeCatalog(box);
                var catalogFn = box.Write("share/catalog.json", catalog.ToString());

                // Server returns stdout followed by stderr, so log lines such as "ERR!" can be
                // asserted on.
                var output = box.Server("updateMasterCatalog", "commonCatalogFn=" + catalogFn);

                var master = JObject.Parse(File.ReadAllText(box.MasterCatalogFn));
                Assert.Equal("Contoso Store", (string)master["Settings"]["corpStoreTitle"]);
                // GroupName is copied into each app from its enclosing group, including for apps
                // that were not installed.
                Assert.Equal("Tools", (string)app(master, "Calc")["GroupName"]);
                Assert.Equal("Office", (string)app(master, "Notes")["GroupName"]);
                Assert.Equal((string)app(catalog, "Editor")["ExeName"], (string)app(master, "Editor")["InstalledLocation"]);
                Assert.Equal(Path.Combine(box.Data, "WindowsApps", CALC_FAMILY_NAME), (string)app(master, "Calc")["InstalledLocation"]);
                // Notes is neither an existing exe nor an installed package, so its location is an
                // empty string, not a missing field.
                Assert.Equal("", (string)app(master, "Notes")["InstalledLocation"]);
                Assert.Equal("Fast", (string)app(master, "Editor")["Features"][0]);
                Assert.Equal("-n", (string)app(master, "Editor")["Args"]);
                // Featured apps keep catalog order across groups: Editor from Tools comes before
                // Notes from Office.
                Assert.Equal(new[] { "Editor", "Notes" }, master["FeaturedApps"].Select(a => (string)a["Name"]));

                var appFiles = Path.Combine(box.LocalState, "AppFiles");
                // Copies are named <app Name>_logo, _splashscreen and _screenshot<index>. Index 1
                // is the missing image, so no file exists for it.
                Assert.Equal("logo", File.ReadAllText(Path.Combine(appFiles, "Editor_logo.png")));
                Assert.Equal("splash", File.ReadAllText(Path.Combine(appFiles, "Editor_splashscreen.png")));
                Assert.Equal("shot", File.ReadAllText(Path.Combine(appFiles, "Editor_screenshot0.png")));
                Assert.False(File.Exists(Path.Combine(appFiles, "Editor_screenshot1.png")));
                Assert.Contains("ERR! Cannot find image", output);

                var toasts = Path.Combine(box.LocalState, "Toasts");
                var lastFeatured = JArray.Parse(File.ReadAllText(Path.Combine(toasts, "LastFeatured.json")));
                Assert.Equal(new[] { "Text Editor", "Notes" }, lastFeatured.Select(a => (string)a["DisplayName"]));
                // The first build only records the featured apps' display names in
                // LastFeatured.json and writes no toast XML.
                Assert.Empty(Directory.GetFiles(toasts, "*.xml"));

                ((JArray)catalog["Groups"][1]["Applications"]).Add(JObject.FromObject(new
                {
                    Name = "Paint", DisplayName = "Paint & Draw", Description = "Draw pictures", FamilyName = "Paint_8wekyb3d8bbwe"
                }));
                // The rebuild adds only Paint. Exactly one toast must appear, named after the
                // app's Name, launching its FamilyName and showing DisplayName, then Description.
                // The & passes through XML escaping unchanged.
                File.WriteAllText(catalogFn, catalog.ToString());
                box.Server("updateMasterCatalog", "commonCatalogFn=" + catalogFn);

                var toast = Assert.Single(Directory.GetFiles(toasts, "*.xml"));
                Assert.Equal("Paint.xml", Path.GetFileName(toast));
                var xml = System.Xml.Linq.XElement.Load(toast);
                Assert.Equal("Paint_8wekyb3d8bbwe", (string)xml.Attribute("launch"));
                Assert.Equal("ToastText02", (string)xml.Element("visual").Element("binding").Attribute("template"));
                Assert.Equal(new[] { "Paint & Draw", "Draw pictures" }, xml.Descendants("text").Select(t => t.Value));
            }
        }

        [Fact]
        public void RunWithoutArgumentsUsesTheSetCommonCatalog()
        {
            using (var box = new Sandbox())
            {
                box.InstallCorpStore();
                var catalogFn = box.Write("share/catalog.json", makeCatalog(box).ToString());
                // setCommonCatalog stores the catalog path in AppSettings.json, and a run with no
                // arguments rebuilds from that stored path.
                box.Server("setCommonCatalog", "commonCatalogFn=" + catalogFn);

                // Hiding the file makes the no-argument run fail, which shows it reads the stored
                // path. That failure must leave no master catalog.
                File.Move(catalogFn, catalogFn + ".old");
                var output = box.Server();
                Assert.Contains("ERR! Cannot find common catalog", output);
                Assert.False(File.Exists(box.MasterCatalogFn));

                File.Move(catalogFn + ".old", catalogFn);
                box.Server();
                // 3 counts Editor and Calc from Tools plus Notes from Office.
                Assert.Equal(3, JObject.Parse(File.ReadAllText(box.MasterCatalogFn))["Groups"].SelectMany(g => g["Applications"]).Count());
            }
        }

        [Fact]
        public void CheckCommonCatalogRebuildsOnlyWhenTheFileChanged()
        {
            using (var box = new Sandbox())
            {
                box.InstallCorpStore();
                var catalog = makeCatalog(box);
                var catalogFn = box.Write("share/catalog.json", catalog.ToString());
                box.Server("setCommonCatalog", "commonCatalogFn=" + catalogFn);
                // Checksum saved by setCommonCatalog. The first checkCommonCatalog sees the same
                // bytes and must not build the master catalog.
                var hash = (string)JObject.Parse(File.ReadAllText(box.AppSettingsFn))["LastCatalogChecksum"];

                Assert.Contains("Common catalog has not changed", box.Server("checkCommonCatalog"));
                Assert.False(File.Exists(box.MasterCatalogFn));

                // Changing the title changes the file's hash, so the next check rebuilds and
                // stores a new checksum. A further check is again a no-op.
                catalog["Settings"]["corpStoreTitle"] = "New Title";
                File.WriteAllText(catalogFn, catalog.ToString());
                box.Server("checkCommonCatalog");
                Assert.Equal("New Title", (string)JObject.Parse(File.ReadAllText(box.MasterCatalogFn))["Settings"]["corpStoreTitle"]);
                var newHash = (string)JObject.Parse(File.ReadAllText(box.AppSettingsFn))["LastCatalogChecksum"];
                Assert.NotEqual(hash, newHash);
                Assert.Contains("Common catalog has not changed", box.Server("checkCommonCatalog"));
            }
        }

        [Fact]
        public void BadCatalogOrMissingCorpStoreWritesNothing()
        {
            using (var box = new Sandbox())
            {
                var catalogFn = box.Write("share/catalog.json", makeCatalog(box).ToString());
                // No CorpStore package folder exists yet, so the server cannot locate LocalState
                // and must stop.
                Assert.Contains("ERR! Cannot find corpStore package", box.Server("updateMasterCatalog", "commonCatalogFn=" + catalogFn));

                box.InstallCorpStore();
                // Truncated JSON. Refusing it must not even create the LocalState folder.
                var badFn = box.Write("share/bad.json", "{ \"Groups\": [ ");
                Assert.Contains("is not valid JSON", box.Server("updateMasterCatalog", "commonCatalogFn=" + badFn));
                Assert.False(Directory.Exists(box.LocalState));
            }
        }
    }
}
