/*
 * Measurement result for a TMHex device, built from continuous takes only. Each take carries its
 * own samples and per-take robust and sigma values. The MO_Avg fields hold measurement-level
 * averages with matching Sigma fields for loss rates, water concentrations, temperatures and
 * humidities. The _F fields sit beside their temperature counterparts in Fahrenheit, as on the
 * takes. All are plain nullable setters; nothing in the class computes them from MO_C_Takes.
 */
using System;
using System.Collections.Generic;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class MeasurementTMHexDto : MeasurementMetaDataDto
    {
        /// <summary>
        /// This may be null. Each take inside can also have a null Samples list.
        /// </summary>
        public IEnumerable<TMHex_C_TakeDto>? MO_C_Takes { get; set; }
        public double? MO_AvgTEWL { get; set; }
        public double? MO_AvgTEWLSigma { get; set; }
        public double? MO_AvgTEWLUncertainty { get; set; }
        public double? MO_AvgTEHL { get; set; }
        public double? MO_AvgTEHLSigma { get; set; }
        public double? MO_AvgHLTEWL { get; set; }
        public double? MO_AvgHLTEWLSigma { get; set; }
        public double? MO_AvgTotalHL { get; set; }
        public double? MO_AvgTotalHLSigma { get; set; }
        public double? MO_AvgCH2OAmbience { get; set; }
        public double? MO_AvgCH2OAmbienceSigma { get; set; }
        public double? MO_AvgCH2OSkin { get; set; }
        public double? MO_AvgCH2OSkinSigma { get; set; }
        public double? MO_AvgTAmbience { get; set; }
        public double? MO_AvgTAmbienceSigma { get; set; }
        public double? MO_AvgTAmbience_F { get; set; }
        public double? MO_AvgTAmbienceSigma_F { get; set; }
        public double? MO_AvgTSkin { get; set; }
        /// <summary>
        /// TSkin1 to TSkin3 and their sigmas are separate values beside the overall TSkin average
        /// and sigma.
        /// </summary>
        public double? MO_AvgTSkin1 { get; set; }
        public double? MO_AvgTSkin2 { get; set; }
        public double? MO_AvgTSkin3 { get; set; }
        public double? MO_AvgTSkinSigma { get; set; }
        public double? MO_AvgTSkinSigma1 { get; set; }
        public double? MO_AvgTSkinSigma2 { get; set; }
        public double? MO_AvgTSkinSigma3 { get; set; }
        public double? MO_AvgTSkin_F { get; set; }
        public double? MO_AvgTSkinSigma_F { get; set; }
        public double? MO_AvgRHAmbience { get; set; }
        public double? MO_AvgRHAmbienceSigma { get; set; }
        public double? MO_AvgRHSkin { get; set; }
        public double? MO_AvgRHSkinSigma { get; set; }
        public double? MO_AvgSSWL { get; set; }
    }
}
