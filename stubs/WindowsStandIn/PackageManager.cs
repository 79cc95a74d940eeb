// Stand-in for Windows.Management.Deployment.PackageManager and the Windows.Foundation async
// types it returns: lists the packages under <LocalApplicationData>/WindowsApps and installs an
// .appx (a zip with AppxManifest.xml at its root) there, on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started, Completed, Canceled, Error }

    public delegate void AsyncOperationWithProgressCompletedHandler<TResult, TProgress>(
        IAsyncOperationWithProgress<TResult, TProgress> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        /// <summary>A handler set after the operation ended is called at once.</summary>
        AsyncOperationWithProgressCompletedHandler<TResult, TProgress> Completed { get; set; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        TResult GetResults();
    }
}

namespace Windows.Management.Deployment
{
    [Flags]
    public enum DeploymentOptions { None = 0 }

    public struct DeploymentProgress
    {
    }

    public sealed class DeploymentResult
    {
        public string ErrorText { get; internal set; }
    }

    public class PackageManager
    {
        private const string PUBLISHER_ID_ALPHABET = "0123456789abcdefghjkmnpqrstvwxyz";

        /// <summary>
        /// The user id is ignored, and every package folder under the install root is listed.
        /// Windows lists only the packages registered for the given user.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            if (!Directory.Exists(Package.InstallRoot))
                return Enumerable.Empty<Package>();
            return Directory.GetDirectories(Package.InstallRoot)
                .Where(d => File.Exists(Path.Combine(d, "AppxManifest.xml")))
                .Select(Package.FromFolder)
                .ToList();
        }

        /// <summary>
        /// Dependency URIs and deployment options are ignored here. Windows also deploys the listed
        /// dependency packages.
        /// </summary>
        public IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress> AddPackageAsync(
            Uri packageUri, IEnumerable<Uri> dependencyPackageUris, DeploymentOptions deploymentOptions)
        {
            var operation = new DeploymentOperation();
            Task.Run(() => operation.Finish(install(packageUri.LocalPath)));
            return operation;
        }

        /// <summary>
        /// Unzips the appx into WindowsApps/&lt;Identity Name&gt;_&lt;publisher id&gt;, replacing an older
        /// copy; gives the error text, or null when it is installed.
        /// </summary>
        private static string install(string appxFn)
        {
            if (!File.Exists(appxFn))
                return string.Format("Package file '{0}' does not exist", appxFn);
            try
            {
                using (var zip = ZipFile.OpenRead(appxFn))
                {
                    var manifestEntry = zip.GetEntry("AppxManifest.xml");
                    if (manifestEntry == null)
                        return string.Format("'{0}' is no appx: it has no AppxManifest.xml", appxFn);
                    XDocument manifest;
                    using (var stream = manifestEntry.Open())
                        manifest = XDocument.Load(stream);
                    var identity = Package.ManifestElement(manifest, "Identity");
                    // Named like a family name, so FindPackagesForUser reports it as one. Windows
                    // names the install folder with version and architecture too and keeps it
                    // under Program Files.
                    var folder = Path.Combine(Package.InstallRoot,
                        (string)identity.Attribute("Name") + "_" + publisherId((string)identity.Attribute("Publisher")));
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    zip.ExtractToDirectory(folder);
                }
            }
            catch (Exception exc)
            {
                return string.Format("'{0}' is no appx: {1}", appxFn, exc.Message);
            }
            return null;
        }

        /// <summary>
        /// The first 8 bytes of SHA-256 over the UTF-16LE publisher, padded with one 0 bit to 65
        /// bits and written as 13 base32 characters.
        /// </summary>
        private static string publisherId(string publisher)
        {
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.Unicode.GetBytes(publisher));
            ulong bits = 0;
            for (int i = 0; i < 8; i++)
                bits = (bits << 8) | hash[i];
            var id = new StringBuilder();
            for (int i = 0; i < 12; i++)
                id.Append(PUBLISHER_ID_ALPHABET[(int)((bits >> (59 - 5 * i)) & 31)]);
            id.Append(PUBLISHER_ID_ALPHABET[(int)((bits & 15) << 1)]);
            return id.ToString();
        }

        private sealed class DeploymentOperation : IAsyncOperationWithProgress<DeploymentResult, DeploymentProgress>
        {
            private readonly object sync = new object();
            private readonly DeploymentResult result = new DeploymentResult();
            private AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> completed;

            public AsyncStatus Status { get; private set; }
            public Exception ErrorCode { get; private set; }

            public AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> Completed
            {
                get { return completed; }
                set
                {
                    bool finished;
                    lock (sync)
                    {
                        completed = value;
                        finished = Status != AsyncStatus.Started;
                    }
                    if (finished && (value != null))
                        value(this, Status);
                }
            }

            public DeploymentResult GetResults()
            {
                return result;
            }

            internal void Finish(string errorText)
            {
                AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress> handler;
                lock (sync)
                {
                    if (errorText != null)
                    {
                        result.ErrorText = errorText;
                        ErrorCode = new IOException(errorText);
                        Status = AsyncStatus.Error;
                    }
                    else
                    {
                        Status = AsyncStatus.Completed;
                    }
                    handler = completed;
                }
                if (handler != null)
                    handler(this, Status);
            }
        }
    }
}
