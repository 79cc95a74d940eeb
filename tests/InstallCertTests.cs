/*
 * Runs installcert.exe under Mono against a freshly generated self-signed certificate and checks
 * the LocalMachine TrustedPeople store for its thumbprint. One test installs a .cer file and then
 * removes it in a finally block, so the machine store ends as it began even when the assertion
 * fails. The other test checks that a .crt file and a call with no argument are both refused with
 * a message on the output.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CorpStore.Tests
{
    public class InstallCertTests
    {
        static readonly string installCertExe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "installcert.exe");

        static X509Certificate2 makeCert(Sandbox box, string fn)
        {
            // Needs openssl on the PATH. It writes a one-day RSA self-signed certificate in DER
            // form, and the X509Certificate2 constructor then loads it from that same file.
            box.Run("openssl", new[] { "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "1", "-subj", "/CN=CorpStore Test",
                "-keyout", Path.Combine(box.Dir, "key.pem"), "-outform", "DER", "-out", Path.Combine(box.Dir, fn) });
            return new X509Certificate2(Path.Combine(box.Dir, fn));
        }

        static X509Certificate2 findTrusted(string thumbprint)
        {
            var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            // Matches on the exact thumbprint with validOnly set to false, so an untrusted
            // self-signed certificate is still found.
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Cast<X509Certificate2>().FirstOrDefault();
            store.Close();
            return found;
        }

        [Fact]
        public void CertificateIsAddedToTrustedPeople()
        {
            using (var box = new Sandbox())
            {
                var cert = makeCert(box, "my.cer");
                try
                {
                    box.Run("mono", new[] { installCertExe, Path.Combine(box.Dir, "my.cer") });
                    Assert.NotNull(findTrusted(cert.Thumbprint));
                }
                finally
                {
                    var store = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    // Removal goes by the certificate object and needs ReadWrite access. The
                    // Assert.Null after the finally block proves the cleanup worked.
                    store.Remove(cert);
                    store.Close();
                }
                Assert.Null(findTrusted(cert.Thumbprint));
            }
        }

        [Fact]
        public void NoArgumentOrWrongNameIsRefused()
        {
            using (var box = new Sandbox())
            {
                // Same kind of DER certificate as in the passing test, only named .crt. It must be
                // refused and stay out of the store.
                var cert = makeCert(box, "my.crt");
                var output = box.Run("mono", new[] { installCertExe, Path.Combine(box.Dir, "my.crt") });
                Assert.Contains("Error the provided certificate is not valid", output);
                Assert.Null(findTrusted(cert.Thumbprint));

                Assert.Contains("No arguments have been passed to this exe", box.Run("mono", new[] { installCertExe }));
            }
        }
    }
}
