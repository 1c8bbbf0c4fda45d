/*
 * Holds fixed check-calibration targets for each device family: an ideal value, a tolerance and,
 * for many entries, a display string of the accepted range. The strings are literals, not computed
 * from the numbers, so changing an ideal or tolerance means editing the matching string too. The
 * melanin, glossiness and Sebu entries have no range string.
 */
namespace MPA.Shared {
    public static class CheckcalConstants {
        /// <summary>
        /// There are two calibration points. Each range string below runs from ideal minus
        /// tolerance to ideal plus tolerance. For example, 750 − 30 to 750 + 30 gives "720 - 780".
        /// </summary>
        public const double CutoIdealCheckcalValue1 = 100;
        public const double CutoIdealCheckcalValue2 = 750;

        public const double CutoCheckcalToleranceValue1 = 100;
        public const double CutoCheckcalToleranceValue2 = 30;

        public const string CutoToleranceValueRange1 = "0 - 200";
        public const string CutoToleranceValueRange2 = "720 - 780";

        public const double CorneoIdealCheckcalValue1 = 20;
        public const double CorneoIdealCheckcalValue2 = 120;

        public const double CorneoCheckcalToleranceValue1 = 5;
        public const double CorneoCheckcalToleranceValue2 = 5;

        public const string CorneoToleranceValueRange1 = "15 - 25";
        public const string CorneoToleranceValueRange2 = "115 - 125";

        public const double IndentoIdealCheckcalValue1 = 1.5;

        /// <summary>
        /// 1.5 − 0.175 and 1.5 + 0.175 give the range "1.325 - 1.675".
        /// </summary>
        public const double IndentoCheckcalToleranceValue1 = 0.175;
        public const string IndentoToleranceValueRange1 = "1.325 - 1.675";

        public const double MexaIdealCheckcalValueMelanin = 241;
        public const double MexaCheckcalToleranceValueMelanin = 10;

        public const double MexaIdealCheckcalValueErythem = 0;
        public const double MexaCheckcalToleranceValueErythem = 10;
        /// <summary>
        /// This range is written as ideal ± tolerance rather than as a min–max span.
        /// </summary>
        public const string MexaToleranceValueRangeErythem = "0 ±10";

        public const double GlossyIdealCheckcalValue = 95;
        public const double GlossyCheckcalToleranceValue = 5;

        /// <summary>
        /// 56 − 54 and 56 + 54 give the range "2 - 110".
        /// </summary>
        public const int FrictioIdealCheckcalValue = 56;
        public const double FrictioCheckcalToleranceValue = 54;
        public const string FrictioToleranceValueRange = "2 - 110";

        /// <summary>
        /// With an ideal of zero the range is one-sided: readings must stay below the tolerance,
        /// shown as "&lt; 0.4".
        /// </summary>
        public const double TmhexCheckcalCheckcalValueTEWL = 0;
        public const double TmhexCheckcalToleranceValueTEWL = 0.4;
        public const string TmhexCheckcalToleranceValueRangeTEWL = "< 0.4";

        public const double TmhexCheckcalCheckcalValueTEWLSpread = 0;
        public const double TmhexCheckcalToleranceValueTEWLSpread = 0.1;
        public const string TmhexCheckcalToleranceValueRangeTEWLSpread = "< 0.1";

        /// <summary>
        /// This group uses the same one-sided form, with 0.8 for both TEWL and its spread; the Nano
        /// group uses 1.2 for both.
        /// </summary>
        public const double TM300CheckcalCheckcalValueTEWL = 0;
        public const double TM300CheckcalToleranceValueTEWL = 0.8;
        public const string TM300CheckcalToleranceValueRangeTEWL = "< 0.8";

        public const double TM300CheckcalCheckcalValueTEWLSpread = 0;
        public const double TM300CheckcalToleranceValueTEWLSpread = 0.8;
        public const string TM300CheckcalToleranceValueRangeTEWLSpread = "< 0.8";

        public const double TMNanoCheckcalCheckcalValueTEWL = 0;
        public const double TMNanoCheckcalToleranceValueTEWL = 1.2;
        public const string TMNanoCheckcalToleranceValueRangeTEWL = "< 1.2";

        public const double TMNanoCheckcalCheckcalValueTEWLSpread = 0;
        public const double TMNanoCheckcalToleranceValueTEWLSpread = 1.2;
        public const string TMNanoCheckcalToleranceValueRangeTEWLSpread = "< 1.2";

        public const double SebuIdealCheckcalValue = 508;
        public const double SebuCheckcalToleranceValue = 20;

        /// <summary>
        /// pH has no ideal value here, only tolerances for offset and gain.
        /// </summary>
        public const double PhCalibrationToleranceValueOffset = 35;
        public const double PhCalibrationToleranceValueGain = 7.5;

    }

}
