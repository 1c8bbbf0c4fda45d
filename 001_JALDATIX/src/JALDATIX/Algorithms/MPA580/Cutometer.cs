/*
 * Turns one skin-suction measurement into parameter sets. The measurement arrives as depth,
 * pressure and sample-count samples. Each ComputeModeN call rebuilds two row arrays, time/depth
 * and depth/pressure, from the stored samples. It then creates fresh QParameters, FParameters and
 * RParameters objects and runs that mode's methods on them. Pre_processing stores the computing
 * instance in a static field, and the static helpers read their samples through it. Those helpers
 * therefore see the instance that most recently ran a ComputeModeN call. Every helper turns a time
 * in seconds into a sample index by multiplying by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JALDATIX.Algorithms.MPA580.CutometerModels;
using JALDATIX.Algorithms.MPA580.CutometerParameters;
using JALDATIX.HMath.LinearRegression;
using Strings;

namespace JALDATIX.Algorithms.MPA580 {
    /// <summary>
    /// Results are read through Rparams, Fparams and Qparams after a ComputeModeN call. Only mode 1
    /// sets Qparams, and modes 2 to 4 leave it null.
    /// </summary>
    public class Cutometer {

        /// <summary>Verbose mode.</summary>
        private static bool _verbose;

        /// <summary>Repetition.</summary>
        int _repetition = default;

        /// <summary>
        /// Passed unchanged to every parameter constructor. Mode 1 also hands it, in seconds, to
        /// AnalyzeExtension and AnalyzeRecovery, which scale it by 100 into an index.
        /// </summary>
        private int _aTime;

        private int _bTime;

        /// <summary>List of samples.</summary>
        private List<Depth_Time_Sample> _deep_time_samples;

        /// <summary>List of samples.</summary>
        private List<Pressure_Depth_Sample> _pressure_deep_samples;

        /// <summary>List of samples.</summary>
        private List<CutometerSample> _cutoSamples;

        /// <summary>The instance whose samples the static helpers read: the one computing last.</summary>
        private static Cutometer _active;

        /// <summary>
        /// The data.
        /// </summary>
        private double[][] _timeDeepData;

        /// <summary>
        /// The data.
        /// </summary>
        private double[][] _deepPressureData;

        /// <summary>Pressure deep computation correctness.</summary>
        private bool _pressureDeepComputationCorrectness;

        /// <summary>
        /// Assigned only by ComputeMode1. Every other mode clears it to null.
        /// </summary>
        private QParameters _qparams;

        private FParameters _fparams;

        private RParameters _rparams;

        /// <summary>
        /// The flag is static, so it is shared by all instances. It gates the console output of the
        /// inflection-point analyses.
        /// </summary>
        internal static bool IsDebugEnabled() {
            return _verbose;
        }

        internal static void SetDebugEnabled(bool value) {
            _verbose = value;
        }

        /// <summary>
        /// General pre-processing of data.
        /// </summary>
        private void Pre_processing() {
            // The static helpers read this instance's lists from here on, until another instance
            // runs a ComputeModeN call.
            _active = this;
            // The length comes from the depth/time list alone. Mode 2 checks beforehand that the
            // pressure list has the same length. The other modes never read pressures, so that row
            // stays all zeros.
            int countOfSamples = _deep_time_samples.Count;
            double[] deeps = new double[countOfSamples];
            double[] times = new double[countOfSamples];
            double[] pressures = new double[countOfSamples];
            for (int i = 0; i < countOfSamples; i++) {
                times[i] = _deep_time_samples[i].ElapsedTime;
                deeps[i] = _deep_time_samples[i].Depth;
                // Only ComputeMode2 sets this flag to true.
                if (_pressureDeepComputationCorrectness) {
                    pressures[i] = _pressure_deep_samples[i].Pressure;
                }

            }
            // Row 0 holds times and row 1 holds depths. The parameter classes and the Analyze
            // methods index rows by this position.
            _timeDeepData = new[] { times, deeps };
            // Here row 0 is depth and row 1 is pressure. Both arrays share the same depth array.
            _deepPressureData = new[] { deeps, pressures };
        }

        /// <summary>
        /// Each incoming sample is split into three new objects, so the instance keeps its own
        /// lists and not the caller's list.
        /// </summary>
        private void Customize_samples(IList<CutometerSample> samples) {
            _deep_time_samples = new List<Depth_Time_Sample>();
            _pressure_deep_samples = new List<Pressure_Depth_Sample>();
            _cutoSamples = new List<CutometerSample>();
            foreach (var sample in samples) {
                // ElapsedTime is computed from Count, so copying Count keeps the sample times.
                _deep_time_samples.Add(new Depth_Time_Sample { Count = sample.Count, Depth = sample.Depth });
                _pressure_deep_samples.Add(new Pressure_Depth_Sample { Depth = sample.Depth, Pressure = sample.Pressure });
                _cutoSamples.Add(new CutometerSample { Depth = sample.Depth, Pressure = sample.Pressure, Count = sample.Count });
            }

        }

        public RParameters Rparams => _rparams;
        public FParameters Fparams => _fparams;
        public QParameters Qparams => _qparams;

        public Cutometer(List<Depth_Time_Sample> depth_Time_Samples, List<Pressure_Depth_Sample> pressure_Depth_Samples, int repetition, int aTime, int bTime) {
            if (depth_Time_Samples == null || depth_Time_Samples.Count == 0) {
                throw new ArgumentException(StringResources.GetString0());
            }
            // The lists are stored by reference, not copied. A null pressure list is accepted here,
            // and only mode 2 checks it.
            _deep_time_samples = depth_Time_Samples;
            _pressure_deep_samples = pressure_Depth_Samples;
            // Zip stops at the shorter list, so _cutoSamples has only as many entries as both
            // lists share. A null pressure list leaves it empty.
            _cutoSamples = depth_Time_Samples.Zip(pressure_Depth_Samples ?? new List<Pressure_Depth_Sample>(), (d, p) => new CutometerSample { Depth = d.Depth, Pressure = p.Pressure, Count = d.Count }).ToList();
            _bTime = bTime;
            _aTime = aTime;
            _repetition = repetition;
        }

        /// <summary>
        /// The combined samples are copied by Customize_samples, so later changes to the caller's
        /// list do not reach this instance.
        /// </summary>
        public Cutometer(IList<CutometerSample> cutoSamples, int repetition, int aTime, int bTime) {
            if (cutoSamples == null || cutoSamples.Count == 0) {
                throw new ArgumentException(StringResources.GetString1());
            }
            Customize_samples(cutoSamples);
            _bTime = bTime;
            _aTime = aTime;
            _repetition = repetition;

        }

        /// <summary>
        /// The order matters here. QParameters.Mode1 must run before RParameters.ComputeFromPoints,
        /// because R is built from Q's extension and recovery inflection points.
        /// </summary>
        public void ComputeMode1() {
            _pressureDeepComputationCorrectness = false;
            Pre_processing();

            _qparams = new QParameters(_timeDeepData, _repetition, _aTime, _bTime);
            _fparams = new FParameters(_timeDeepData, _repetition, _aTime, _bTime);
            _rparams = new RParameters(_timeDeepData, _deepPressureData, _repetition, _aTime, _bTime);

            _qparams.Mode1();
            _rparams.ComputeFromPoints(_qparams.IP_Extension, _qparams.IP_Recovery);
            _fparams.Mode1();

            // Both analyses run on the time/depth rows, with _aTime as the split time in seconds.
            AnalyzeExtension(_timeDeepData, _aTime);
            AnalyzeRecovery(_timeDeepData, _aTime);
        }

        /// <summary>
        /// Q and F are cleared before the checks, so a thrown exception leaves no stale values from
        /// an earlier mode. _rparams keeps its previous value in that case.
        /// </summary>
        public void ComputeMode2() {
            _qparams = null;
            _fparams = null;
            _pressureDeepComputationCorrectness = true;
            if (_pressure_deep_samples == null || _pressure_deep_samples.Count == 0) {
                throw new ArgumentException(StringResources.GetString2());
            }
            // Pre_processing reads pressure by the same index as depth, so unequal lengths would
            // misalign or overrun the pressure list.
            if (_deep_time_samples.Count != _pressure_deep_samples.Count)
                throw new ArgumentException(StringResources.GetString3());
            Pre_processing();
            _rparams = new RParameters(_timeDeepData, _deepPressureData, _repetition, _aTime, _bTime);

            _rparams.ComputeWithRecovery();

            _fparams = new FParameters(_timeDeepData, _repetition, _aTime, _bTime);
            _fparams.Mode2CTPlus();

        }

        /// <summary>
        /// Mode 3 uses only time and depth. Pressure stays zero in the depth/pressure rows handed
        /// to RParameters.
        /// </summary>
        public void ComputeMode3() {
            _qparams = null;
            _fparams = null;
            _pressureDeepComputationCorrectness = false;
            Pre_processing();
            _rparams = new RParameters(_timeDeepData, _deepPressureData, _repetition, _aTime, _bTime);
            _rparams.ComputeWithExtension();

            _fparams = new FParameters(_timeDeepData, _repetition, _aTime, _bTime);
            _fparams.Mode3CTPlus();
        }

        /// <summary>
        /// Mode 4 follows the same pattern as mode 3, but with the inflection-based R and F
        /// computations.
        /// </summary>
        public void ComputeMode4() {
            _qparams = null;
            _fparams = null;
            _pressureDeepComputationCorrectness = false;
            Pre_processing();
            _rparams = new RParameters(_timeDeepData, _deepPressureData, _repetition, _aTime, _bTime);
            _rparams.ComputeWithInflection();
            _fparams = new FParameters(_timeDeepData, _repetition, _aTime, _bTime);
            _fparams.Mode4CTPlus();

        }

        /// <summary>
        /// Computations Field peak.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The Point containing: Peak time and Peak value.</returns>
        internal static Point FindPeakPoint(double time) {
            // Time becomes a count through rounding. For example, 1.5 s gives 150. Convert.ToInt32
            // rounds a midpoint to the even integer.
            var index = Convert.ToInt32(time * 100);
            // The starting sample is taken by list position, while this filter matches on the
            // Count value.
            var samplesFromIndex = _active._deep_time_samples.Where(c => c.Count >= index);
            var peak = _active._deep_time_samples[index].Depth;
            var peakPoint = new Point(_active._deep_time_samples[index].Count, _active._deep_time_samples[index].Depth);
            // Only a strictly deeper sample replaces the current peak, so among equal maxima the
            // first one in list order wins. The returned X is a Count, not seconds.
            foreach (var item in samplesFromIndex) {
                if (item.Depth > peak) {
                    peakPoint = new Point(item.Count, item.Depth);
                    peak = item.Depth;
                }

            }
            return peakPoint;
        }

        /// <summary>
        /// Computations Rk.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The pressure.</returns>
        internal static double GetPressureAt(double time) {
            var index = Convert.ToInt32(time * 100);
            // The depth reached at this count becomes a threshold.
            var depthLastSample = _active._cutoSamples.Find(c => c.Count == index).Depth;


            // Every sample at least as deep as the threshold is collected. The pressure of the
            // last one in list order is returned. For example, if the sample at count 100 is 0.5
            // deep and the last sample of depth 0.5 or more is at count 240, the pressure at count
            // 240 is returned.
            var deeperSamples = _active._cutoSamples.FindAll(c => c.Depth >= depthLastSample);
            return deeperSamples == null
                ? _active._cutoSamples.Find(c => c.Count == index).Pressure //Case of item not found
                : deeperSamples.Last().Pressure;

        }

        internal static double GetDepthAt(double time) {
            var index = Convert.ToInt32(time * 100);
            // First throws InvalidOperationException when no sample has this Count. The depth is
            // rounded to 4 decimals.
            return Math.Round(_active._deep_time_samples.First(c => c.Count == index).Depth, 4);

        }

        internal static double GetPressureAtCount(double time) {
            var index = Convert.ToInt32(time * 100);
            var depth = _active._deep_time_samples.First(c => c.Count == index).Depth;
            // Pressure is matched by exact double equality of depth. The result is the first
            // pressure sample with that depth, which need not be the sample at this time.
            return _active._pressure_deep_samples.First(c => c.Depth == depth).Pressure;
        }

        /// <summary>
        /// Integrates depth over time with the trapezoidal rule, from list position time0×100 over
        /// round(time×100 − that index) intervals.
        /// </summary>
        internal static double IntegrateDepthOverTime(double time0, double time) {
            var t0 = time0 * 100;
            var t = time * 100;
            var indexT0 = Convert.ToInt32(t0);
            // This is a step count, not an end index. For example, time0 0.5 and time 1.0 give a
            // start of 50 and 50 steps. Take then yields 51 samples and 50 trapezoids.
            var indexT = Convert.ToInt32(t - indexT0);
            var qValue = 0.0;
            var deeps = _active._deep_time_samples.Skip(indexT0).Take(indexT + 1).ToList();
            for (var i = 1; i < deeps.Count; i++) {

                var avgD = (deeps[i].Depth + deeps[i - 1].Depth) / 2;
                // Each trapezoid uses the real ElapsedTime gap, not a fixed 0.01 s.
                var deltaT = deeps[i].ElapsedTime - deeps[i - 1].ElapsedTime;

                qValue += avgD * deltaT;

            }

            return qValue;

        }

        /// <summary>
        /// Sums depth over a window that is half-open in list positions, with both ends shifted
        /// back by one sample.
        /// </summary>
        internal static double SumDepthBetween(double time0, double time) {
            var t0 = time0 * 100;
            var t = time * 100;
            var indexT0 = Convert.ToInt32(t0);
            var indexT = Convert.ToInt32(t);
            // For example, time0 0.1 and time 0.3 give 10 and 30. These shift to 9 and 29, so
            // samples 9 to 28 are summed. A zero index is not shifted.
            if (indexT0 > 0) indexT0--;
            if (indexT > 0) indexT--;

            // Take gets the window length, end index minus start index. The rounded
            // depth sum times 0.01 treats each sample as 0.01 s wide; e.g. a sum of 12.3456 gives
            // 0.123456.
            return Math.Round((_active._deep_time_samples.Skip(indexT0).Take(indexT - indexT0).Sum(x => x.Depth)), 4) * .01;
        }

        /// <summary>
        /// Finds the extension inflection point. It fits lines over prefixes of 4 to 17 samples
        /// from the start, so datas needs at least 17 columns. Max then picks one fit using
        /// LineRegressionModel's own ordering.
        /// </summary>
        internal static InflectionPointProcessing AnalyzeExtension(double[][] datas, int time) {
            double rSquare = 0.0, c0 = 0.0, c1 = 0.0;
            const double toleranceIp = 0.007;
            if (datas == null || datas[1].Length == 0) {
                throw new Exception(StringResources.GetString4());
            }

            var corelation = new InflectionPointProcessing();
            // Seconds become a sample index. For example, 2 s gives index 200. Both rows need more
            // than that many entries, because datas[1][time] is read below.
            time *= 100;
            //Fit lines over growing prefixes of the samples.
            var lineRegressionModels = new List<LineRegressionModel>();
            for (var i = 0; i < 14; i++) {
                var x = new double[4 + i];
                var y = new double[4 + i];
                for (var j = 0; j < x.Length; j++) {
                    x[j] = datas[0][j];
                    y[j] = datas[1][j];
                }
                SimpleRegression.Fit(x, y, out rSquare, out c0, out c1);
                lineRegressionModels.Add(new LineRegressionModel { C0 = c0, C1 = c1, RsQuare = rSquare });
            }
            var tempC = lineRegressionModels.Max();
            corelation.CorelineExtC0 = tempC.C0;
            corelation.CorelineExtC1 = tempC.C1;
            //Third : find top inflection points
            var listInflectPoints = new List<Point>();
            var j1 = 0;
            for (; j1 < time; j1++) {
                var tempy = datas[1][j1];
                var tempx = datas[0][j1];
                var tempLinex = corelation.CorelineExtC1 * tempx + corelation.CorelineExtC0;
                var tempOrthogonalAngleCos = Math.Cos(Math.Atan(corelation.CorelineExtC1));
                // The vertical gap times cos(atan(slope)) is the perpendicular distance to the
                // line. For example, with slope 1 the cosine is 0.7071, so a 0.009 gap gives
                // 0.0064, which is under 0.007 and is kept.
                if (Math.Abs(Math.Abs(tempy - tempLinex) * tempOrthogonalAngleCos) < toleranceIp) {
                    listInflectPoints.Add(new Point(tempx, tempy));
                }
            }

            //From the inflection points the points with MAX X and Y values that approximates the common inflection point 
            if (listInflectPoints.Count > 0) {
                // The largest X and the largest Y are taken separately, so the point need not be
                // one of the samples.
                corelation.IP_Extension = new Point(listInflectPoints.Max(p => p.X), listInflectPoints.Max(p => p.Y));
                // Depth at the index times the index over 100 is depth times seconds. For example,
                // depth 0.4 at index 200 gives 0.8.
                corelation.AreaA0 = datas[1][time] * time / 100;
                // Subtracts half the squared depth divided by the slope. Continuing the example,
                // slope 2 gives 0.5·0.16/2 = 0.04, so AreaA is 0.76. A zero slope makes this term
                // infinite.
                corelation.AreaA = corelation.AreaA0 - (.5 * datas[1][time] * datas[1][time]) / corelation.CorelineExtC1;
                if (IsDebugEnabled()) {
                    Console.WriteLine(StringResources.GetString5(), corelation.IP_Extension.X, corelation.IP_Extension.Y);
                }
            }

            return corelation;
        }

        /// <summary>
        /// Finds the recovery inflection point from seven fits over short windows that start at
        /// time×100. There are 6 points at offsets 0, 1 and 2, then 4 and 5 points at offset 3,
        /// then 9 points at offsets 0 and 1. This needs at least index + 10 columns.
        /// </summary>
        internal static InflectionPointProcessing AnalyzeRecovery(double[][] datas, int time) {
            // SimpleRegression.Fit returns R², intercept and slope, in that order. windowRSquare,
            // windowC0 and windowC1 hold those three values for each later fit.
            double rSquare, c0, c1, windowRSquare, windowC0, windowC1;

            var j = -1;
            const double toleranceIp = 0.007;
            var corelation = new InflectionPointProcessing();
            time *= 100;
            var xDat = new double[6];
            var yDat = new double[6];
            if (datas == null || datas[1].Length == 0) {
                throw new Exception(StringResources.GetString6());
            }

            for (var i = 0; i < 6; i++) {
                xDat[i] = datas[0][i + time];
                yDat[i] = datas[1][i + time];
            }
            //find the Least-Squares Linear Fit two-variable linear regression line
            SimpleRegression.Fit(xDat, yDat, out rSquare, out c0, out c1);
            // xDat and yDat are refilled in place for the next windows. Each fit result is copied
            // into its own model first, so the refill does not change it.
            var fit6At0 = new LineRegressionModel { C0 = c0, C1 = c1, RsQuare = rSquare };
            for (var i = 0; i < 6; i++) {
                xDat[i] = datas[0][i + 1 + time];//Compute the linear regression between the current points and the followings.
                yDat[i] = datas[1][i + 1 + time];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1);
            var fit6At1 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };
            for (var i = 0; i < 6; i++) {
                xDat[i] = datas[0][i + 2 + time];//Compute the linear regression between the current points and the followings.
                yDat[i] = datas[1][i + 2 + time];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1);
            var fit6At2 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };
            xDat = new double[4];
            yDat = new double[4];
            for (var i = 0; i < 4; i++) {
                xDat[i] = datas[0][i + 3 + time];
                yDat[i] = datas[1][i + 3 + time];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1);
            var fit4At3 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };
            xDat = new double[5];
            yDat = new double[5];
            for (var i = 0; i < 5; i++) {
                xDat[i] = datas[0][i + 3 + time];
                yDat[i] = datas[1][i + time + 3];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1);
            var fit5At3 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };
            xDat = new double[9];
            yDat = new double[9];
            for (var i = 0; i < 9; i++) {
                xDat[i] = datas[0][i + time];
                yDat[i] = datas[1][i + time];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1);
            var fit9At0 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };
            for (var i = 0; i < 9; i++) {
                xDat[i] = datas[0][i + 1 + time];
                yDat[i] = datas[1][i + time + 1];
            }
            SimpleRegression.Fit(xDat, yDat, out windowRSquare, out windowC0, out windowC1); //find the Least-Squares Linear Fit
            var fit9At1 = new LineRegressionModel { C0 = windowC0, C1 = windowC1, RsQuare = windowRSquare };

            // The chosen fit comes from LineRegressionModel's ordering, as in AnalyzeExtension.
            var tempC = new List<LineRegressionModel> { fit6At0, fit6At1, fit6At2, fit4At3, fit5At3, fit9At0, fit9At1 }.Max();
            corelation.CorelineRecC0 = tempC.C0;
            corelation.CorelineRecC1 = tempC.C1;

            #region Third : find lower inflection points

            var listInflectPoints = new List<Point>();

            j = time;
            // Unlike the extension scan, this one runs from the split index to the last sample.
            for (; j < datas[1].Length; j++) {
                var tempy = datas[1][j];
                var tempx = datas[0][j];
                var tempLineX = corelation.CorelineRecC1 * tempx + corelation.CorelineRecC0;
                var tempOrthogonalAngleCos = Math.Cos(Math.Atan(corelation.CorelineRecC1));
                if (Math.Abs(Math.Abs(tempy - tempLineX) * tempOrthogonalAngleCos) < toleranceIp) {
                    listInflectPoints.Add(new Point(tempx, tempy));
                }
            }
            #endregion

            #region Compute the ingflection point B

            //From the inflection points the points with MAX X and MIN Y values that approximates the common inflection point 
            if (listInflectPoints.Count > 0) {
                // The largest X is paired with the smallest Y, the lowest depth reached during
                // recovery. The point need not be an actual sample.
                corelation.IP_Recovery = new Point(listInflectPoints.Max(p => p.X), listInflectPoints.Min(p => p.Y));
                // Uses the same depth-times-seconds formula as AreaA0, evaluated at the same split
                // index.
                corelation.AreaB0 = datas[1][time] * time / 100;
                if (IsDebugEnabled()) {
                    Console.WriteLine(StringResources.GetString7(), corelation.IP_Recovery.X, corelation.IP_Recovery.Y);
                }

            }
            #endregion

            return corelation;

        }
    }
}
