/*
 * Payload of one gaze package, serialized with camelCase names (version, packageId, latency,
 * visualization, gazePoints). Version is always DataContractVersion.CurrentVersion. Each inner
 * list holds a normalized x, a normalized y and a Unix millisecond timestamp as built by
 * TwitchExtensionClient, which mixes floats with a long.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SoldaFen.Model.Twitch
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class Package
    {
        #region Public Properties
        public int Version { get; }
        public int PackageId { get; }
        public float Latency { get; }
        public PackageVisualizationSettings Visualization { get; }
        public List<List<object>> GazePoints { get; }

        #endregion

        #region Public Constructors

        public Package(int packageId, float latency, PackageVisualizationSettings packageVisualizationSettings, List<List<object>> gazePoints)
        {
            Version = DataContractVersion.CurrentVersion;
            PackageId = packageId;
            Latency = latency;
            Visualization = packageVisualizationSettings;
            GazePoints = gazePoints;
        }

        #endregion
    }
}
