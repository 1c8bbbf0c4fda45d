using System;

namespace MPA.Shared.DTOs
{
    /// <summary>
    /// Shared base for single and continuous takes. Index counts from 0 within a take list and
    /// stays 0 outside one. All ambient fields may be null when no reading was taken.
    /// </summary>
    [Serializable]
    public abstract class GenericTakeDto
    {
        /// <summary>
        /// Index einer Einzelmessung innerhalb einer MO_S_Takes/MO_C_Take Liste. Sonst 0 default
        /// in C# starten Zählung bei 0
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Ermittlungszeitpunkt des gemittelten Wertes
        /// </summary>
        public DateTime? TimeOfMeasurement { get; set; }

        public double? Ambient_T_Celsius { get; set; }
        /// <summary>
        /// Stored separately from the Celsius value, so both fields must be set together to keep
        /// them consistent.
        /// </summary>
        public double? Ambient_T_Fahrenheit { get; set; }
        public double? Ambient_rH { get; set; }
        public double? Ambient_hPa { get; set; }
    }
}
