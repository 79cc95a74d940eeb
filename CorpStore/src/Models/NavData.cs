using Newtonsoft.Json;

namespace CorpStore.Models
{
    // This is used to send to other exe's that are launched in multi-exe app packages.
    // The target exe will need to pick up the data from the command line.
    class NavData
    {
        public PackageInfo CurrentApp;
        public PackageInfoGroup CurrentGroup;
        public string FamilyName;
        public string ActiveGroupName;

        /// <summary>
        /// Serializes the public fields, including the whole current app and group, so the
        /// receiving program gets the full objects and not just names.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns null on malformed input and puts the reason in errStr; errStr is empty on
        /// success, so callers should check both.
        /// </summary>
        public static NavData Deserialize(string serializedData, out string errStr)
        {
            NavData navData = null;
            errStr = "";

            try
            {
                // Input that parses to a JSON null also yields a null result with an empty errStr.
                navData = JsonConvert.DeserializeObject<NavData>(serializedData);
            }
            catch (System.Exception ex)
            {
                errStr = string.Format("Unhandled exception while trying to deserialize navdata: {0}", ex.Message);
            }

            return navData;
        }
    }
}
