/*
 * Outer POST body for /package: version, key, and the Package already serialized to a JSON string,
 * so the package travels as a string value nested inside this object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SoldaFen.Model.Twitch
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class PackageRequest
    {
        #region Public Properties

        public int Version { get; }
        public string Key { get; }
        public string Package { get; }

        #endregion

        #region Public Constructors

        public PackageRequest(string key, string package)
        {
            Version = DataContractVersion.CurrentVersion;
            Key = key;
            Package = package;
        }

        #endregion
    }
}
