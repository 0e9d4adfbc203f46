/*
 * Snapshot of the visualization settings in the form sent inside each package.
 * DefaultNamingStrategy keeps PascalCase names such as BubbleColor and VisualisationMode, while
 * the nested JSColor serializes as r, g, b and a. Values are copied once in the constructor, so
 * TwitchExtensionClient builds a new instance whenever settings change.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SoldaFen.Model.Overlay;
using SoldaFen.Model.Settings;

namespace SoldaFen.Model.Twitch
{
    [JsonObject(NamingStrategyType = typeof(DefaultNamingStrategy))]
    public class PackageVisualizationSettings
    {
        /// <summary>
        /// Maps each Shape to the mode string that is sent; a Shape value with no entry here makes
        /// the constructor throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Shape, string> TwitchShapeNames = new Dictionary<Shape, string>
        {
            { Shape.Bubble, "bubble"},
            { Shape.Solid, "solid"},
            { Shape.Heatmap, "heatmap"}
        };

        #region Public Properties

        public JSColor BubbleColor { get; }
        public JSColor BackgroundColor { get; }
        public string VisualisationMode { get; }
        public float Size { get; }
        public float Trail { get; }
        public float Responsiveness { get; }
        public float Decay { get; }
        public bool Visible { get; }

        #endregion

        #region Public Constructors

        public PackageVisualizationSettings(VisualizationSettings visualizationSettings, bool isVisible)
        {
            BubbleColor = new JSColor(visualizationSettings.Color);
            BackgroundColor = new JSColor(visualizationSettings.BackgroundColor);
            VisualisationMode = TwitchShapeNames[visualizationSettings.Shape];
            Size = visualizationSettings.Size;
            Trail = visualizationSettings.Trail;
            Responsiveness = visualizationSettings.Responsiveness;
            Decay = visualizationSettings.Decay;
            Visible = isVisible;
        }

        #endregion

        [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
        public class JSColor
        {
            public byte R { get; }
            public byte G { get; }
            public byte B { get; }
            public float A { get; }

            public JSColor(Color color)
            {
                var mediaColor = color.ToMediaColor();
                R = mediaColor.R;
                G = mediaColor.G;
                B = mediaColor.B;
                // ScA is alpha as a float from 0 to 1; rounding to two places turns alpha byte 128
                // (0.50196) into 0.5.
                A = (float)Math.Round(mediaColor.ScA, 2);
            }
        }
    }
}
