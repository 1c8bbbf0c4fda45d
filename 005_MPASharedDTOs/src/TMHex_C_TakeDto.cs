using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    /// <summary>
    /// One continuous take on the TMHex. It holds the robust value, the sigma and some averages of
    /// each quantity over its samples. The documentation names 0 as the default. The properties are
    /// nullable, however, so a value never set reads as null, not 0. A consumer should therefore
    /// treat null and 0 as separate cases. Celsius and Fahrenheit values are stored side by side
    /// and are not derived from one another, so whoever fills this take must keep them consistent.
    /// TEWL is available three ways: TEWLAvg, TEWLRobust and TEWLSigma. Pick the one the evaluation
    /// expects, since they can differ for the same samples. SSWL is set once per take, not per
    /// sample.
    /// </summary>
    [Serializable]
    public class TMHex_C_TakeDto : GenericContinuousTakeDto
    {
        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179. Sonst 0 default
        /// </summary>
        public double? TEWL_MeasurementUncertainty { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1167.). Sonst 0 default
        /// </summary>
        public double? TEHLRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (SDTEHL). Sonst 0 default
        /// </summary>
        public double? TEHLSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1169.). Sonst 0 default
        /// </summary>
        public double? HLTEWLRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (SDHLTEWL). Sonst 0 default
        /// </summary>
        public double? HLTEWLSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11714.). Sonst 0 default
        /// </summary>
        public double? HLTotalRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (SDHL). Sonst 0 default
        /// </summary>
        public double? HLTotalSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1177.). Sonst 0 default
        /// </summary>
        public double? CH2OAmbienceRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11788.). Sonst 0 default
        /// </summary>
        public double? CH2OAmbienceSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1179.) Sonst 0 default
        /// </summary>
        public double? CH2OSkinRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (SDCH2OSkin). Sonst 0 default
        /// </summary>
        public double? CH2OSkinSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11711.). Sonst 0 default
        /// </summary>
        public double? TemperatureCelsiusAmbienceRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11719.). Sonst 0 default
        /// </summary>
        public double? TemperatureCelsiusAmbienceSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1178.). Sonst 0 default
        /// </summary>
        public double? TemperatureFahrenheitAmbienceRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1174.). Sonst 0 default
        /// </summary>
        public double? TemperatureFahrenheitAmbienceSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1175.). Sonst 0 default
        /// </summary>
        public double? TemperatureCelsiusSkinRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11710.). Sonst 0 default
        /// </summary>
        public double? TemperatureCelsiusSkinSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11713.). Sonst 0 default
        /// </summary>
        public double? TemperatureFahrenheitSkinRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11712.). Sonst 0 default
        /// </summary>
        public double? TemperatureFahrenheitSkinSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11716.). Sonst 0 default
        /// </summary>
        public double? RelativeHumidityAmbienceRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1176.). Sonst 0 default
        /// </summary>
        public double? RelativeHumidityAmbienceSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1172.). Sonst 0 default
        /// </summary>
        public double? RelativeHumiditySkinRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES11715.). Sonst 0 default
        /// </summary>
        public double? RelativeHumiditySkinSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (RES1171.). Sonst 0 default
        /// </summary>
        public double? TEWLAvg { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (Continuous_TEWLRobust.). Sonst 0 default
        /// </summary>
        public double? TEWLRobust { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (Continuous_TEWL_sigma). Sonst 0 default
        /// </summary>
        public double? TEWLSigma { get; set; }

        /// <summary>
        /// Ausgabwert für Auswertung RepRes RES1179 (SkinSorptionWaterLoss). Sonst 0 default
        /// </summary>
        public double? SSWL { get; set; }

        /// <summary>
        /// The raw samples behind the statistics above. The list may be null, and unlike
        /// CM825_C_TakeDto, no empty list is created in a constructor.
        /// </summary>
        public IEnumerable<SampleTMHexDto>? Samples { get; set; }
    }
}
