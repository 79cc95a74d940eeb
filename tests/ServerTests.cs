using System;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CorpStore.Tests
{
    public class ServerTests
    {
        [Fact]
        public void SyntaxShowsEveryExample()
        {
            using (var box = new Sandbox())
            {
                var output = box.Server("?");
                Assert.Contains("CorpStoreServer Syntax:", output);
                Assert.Contains("CorpStoreServer startWin32App exeName=", output);
                Assert.Contains("CorpStoreServer startStoreApp displayName=", output);
                Assert.Contains("CorpStoreServer updateMasterCatalog commonCatalogFn=commonCatalog.json", output);
                // Showing the help must not create AppSettings.json.
                Assert.False(File.Exists(box.AppSettingsFn));
            }
        }

        [Fact]
        public void SetCommonCatalogStoresExpandedPathAndHash()
        {
            using (var box = new Sandbox())
            {
                var catalogFn = box.Write("share/catalog.json", "{ \"Groups\": [] }");
                // %CATALOG_SHARE% comes from an environment variable set through Run's name, value
                // pairs. The stored path must be the expanded one.
                box.Run("mono", new[] { Path.Combine(box.ExeDir, "CorpStoreServer.exe"), "setCommonCatalog", "commonCatalogFn=%CATALOG_SHARE%/catalog.json" },
                    "CATALOG_SHARE", Path.GetDirectoryName(catalogFn));

                var settings = JObject.Parse(File.ReadAllText(box.AppSettingsFn));
                Assert.Equal(catalogFn, (string)settings["CommonCatalogFn"]);
                string hash;
                using (var sha = SHA256.Create())
                    hash = BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(catalogFn))).Replace("-", "");
                Assert.Equal(hash, (string)settings["LastCatalogChecksum"]);

                var before = File.ReadAllText(box.AppSettingsFn);
                // Without commonCatalogFn the command is refused, and AppSettings.json must stay
                // byte for byte as before.
                var output = box.Server("setCommonCatalog");
                Assert.Contains("commonCatalogFn is a required parameter", output);
                Assert.Equal(before, File.ReadAllText(box.AppSettingsFn));

                var otherFn = box.Write("other/catalog.json", "{ \"Groups\": [] }");
                // Given in URI form, the parameter is still reported as missing, and the settings
                // must stay unchanged.
                output = box.Server("corpstore://setCommonCatalog?commonCatalogFn=" + Uri.EscapeDataString(otherFn));
                Assert.Contains("commonCatalogFn is a required parameter", output);
                Assert.Equal(before, File.ReadAllText(box.AppSettingsFn));
            }
        }

        [Fact]
        public void StartWin32AppStartsTheExeWithItsArguments()
        {
            using (var box = new Sandbox())
            {
                var outFn = Path.Combine(box.Dir, "out.txt");
                var script = box.Script("tools/app.sh", outFn);

                // "args=hello world" arrives as a single argument and the script echoes it back.
                // mode=quiet is passed as well.
                box.Server("startWin32App", "exeName=" + script, "args=hello world", "mode=quiet");
                Assert.Equal("hello world\n", Sandbox.WaitForFile(outFn));

                File.Delete(outFn);
                // URI form with %22-quoted exeName and args, decoded so the script receives "from
                // uri" as its argument.
                box.Server("corpstore://startWin32App?exeName=%22" + Uri.EscapeDataString(script) + "%22&args=%22from%20uri%22");
                Assert.Equal("from uri\n", Sandbox.WaitForFile(outFn));
            }
        }

        [Fact]
        public void StartWin32AppWithMissingExeLogsError()
        {
            using (var box = new Sandbox())
            {
                var output = box.Server("startWin32App", "exeName=" + Path.Combine(box.Dir, "missing.sh"));
                Assert.Contains("ERR! Cannot start win32 process", output);
                // The log lives under Data/CorpStoreServer, which is the server's
                // LocalApplicationData in the sandbox.
                Assert.Contains("missing.sh", File.ReadAllText(Path.Combine(box.Data, "CorpStoreServer", "CorpStoreServer.log")));
            }
        }
    }
}
