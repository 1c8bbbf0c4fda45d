/*
 * One TMHex reading. It holds loss rates, water concentrations, skin and ambient temperature and
 * humidity, and optional error bands for skin temperature. It also carries two raw two-dimensional
 * grids. Values typed double? may be absent for a sample, while plain doubles read 0 when unset.
 */
using System;

namespace MPA.Shared.DTOs
{
    [Serializable]
    public class SampleTMHexDto : GenericSampleDto
    {
        public double TEWL_err { get; set; }
        public double TETL { get; set; }
        public double TLTEWL { get; set; }
        public double? TEWL_Avg { get; set; }
        public double? TEWL_Spread { get; set; }
        public double? TEWL_Uncertainty { get; set; }
        /// <summary>
        /// This is computed on every read and has no backing field, so it is never stored or set
        /// directly. For TETL 2.5 and TLTEWL 1.0 it returns 3.5.
        /// </summary>
        public double TLTotal { get => TETL + TLTEWL; }
        public double CH2OSkin { get; set; }
        public double CH2OAmbient { get; set; }
        public double? TSkin { get; set; }
        public double? TSkin_F { get; set; }
        public double? TSkin_err { get; set; }
        public double? TSkin_err_low { get; set; }
        public double? TSkin_err_high { get; set; }
        public double? TSkin_err_F { get; set; }
        public double? TSkin_err_low_F { get; set; }
        public double? TSkin_err_high_F { get; set; }
        public double? TAmbientSensor { get; set; }
        public double? RHAmbientSensor { get; set; }
        public double TAmbient { get; set; }
        public double TAmbient_F { get; set; }
        public double RHSkin { get; set; }
        public double RHAmbient { get; set; }
        /// <summary>
        /// These are rank-two arrays that stay null until assigned. Use GetLength(0) and
        /// GetLength(1) for their size.
        /// </summary>
        public double[,] T_Raw { get; set; }
        public double[,] RH_Raw { get; set; }
        public double TEWL { get; set; }
    }
}
