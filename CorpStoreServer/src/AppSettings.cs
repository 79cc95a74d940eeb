/*
 * Loads the server's two settings from JSON and writes them back to the same file. Init must come
 * before Save, since it records the path Save writes to. Neither method throws; each failure's
 * message is kept for lastErrStr.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace CorpStoreServer
{
    /// <summary>
    /// The server's settings, kept as JSON in AppSettings.json beside the exe.
    /// </summary>
    public class AppSettings
    {
        private string fn;
        /// <summary>
        /// Each failure overwrites this and a success never clears it, so lastErrStr reports the
        /// latest failure, however old.
        /// </summary>
        private string errStr = "";

        public string CommonCatalogFn { get; set; }
        public string LastCatalogChecksum { get; set; }

        /// <summary>
        /// A missing file leaves both values empty (Save creates it); unreadable JSON gives false.
        /// </summary>
        public bool Init(string fn, Log log)
        {
            var retVal = false;
            this.fn = fn;
            // Reset first because PopulateObject sets only the keys present in the file.
            CommonCatalogFn = "";
            LastCatalogChecksum = "";

            try
            {
                if (File.Exists(fn))
                {
                    JsonConvert.PopulateObject(File.ReadAllText(fn), this);
                    log.LogInfo("Read app settings from '{0}'", fn);
                }
                else
                {
                    log.LogInfo("No app settings file at '{0}' yet - starting with empty settings", fn);
                }
                retVal = true;
            }
            catch (Exception exc)
            {
                errStr = string.Format("Cannot read app settings from '{0}': {1}", fn, exc.Message);
            }

            return retVal;
        }

        public bool Save()
        {
            var retVal = false;

            try
            {
                // Only the two public properties are written; the private fields are left out by
                // the serializer's defaults.
                File.WriteAllText(fn, JsonConvert.SerializeObject(this, Formatting.Indented));
                retVal = true;
            }
            catch (Exception exc)
            {
                errStr = string.Format("Cannot write app settings to '{0}': {1}", fn, exc.Message);
            }

            return retVal;
        }

        public string lastErrStr()
        {
            return errStr;
        }
    }
}
