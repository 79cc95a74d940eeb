// Stand-in for Windows.ApplicationModel.Package and Windows.Storage.StorageFolder, which only
// Windows has. An installed package here is one folder under <LocalApplicationData>/WindowsApps,
// named by its family name and holding its files and its AppxManifest.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace Windows.ApplicationModel
{
    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public sealed class PackageId
    {
        /// <summary>
        /// Here this is the install folder's name, whereas Windows derives the family name from the
        /// manifest's Identity Name and a hash of its Publisher.
        /// </summary>
        public string FamilyName { get; internal set; }
        public PackageVersion Version { get; internal set; }
    }

    public sealed class Package
    {
        public PackageId Id { get; private set; }
        public string DisplayName { get; private set; }
        public Windows.Storage.StorageFolder InstalledLocation { get; private set; }

        internal static string InstallRoot
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowsApps");
            }
        }

        internal static XElement ManifestElement(XDocument manifest, string localName)
        {
            return manifest.Descendants().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        internal static Package FromFolder(string folder)
        {
            var manifest = XDocument.Load(Path.Combine(folder, "AppxManifest.xml"));
            var parts = ((string)ManifestElement(manifest, "Identity").Attribute("Version") ?? "")
                .Split('.').Select(p => ushort.TryParse(p, out var n) ? n : (ushort)0)
                .Concat(new ushort[4]).ToArray();
            var properties = ManifestElement(manifest, "Properties");
            return new Package
            {
                Id = new PackageId
                {
                    FamilyName = Path.GetFileName(folder),
                    Version = new PackageVersion { Major = parts[0], Minor = parts[1], Build = parts[2], Revision = parts[3] }
                },
                DisplayName = properties == null ? null :
                    (string)properties.Elements().FirstOrDefault(e => e.Name.LocalName == "DisplayName"),
                InstalledLocation = new Windows.Storage.StorageFolder(folder)
            };
        }
    }
}
