using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeNo.PredictionTemperature
{
    /// <summary>
    /// This class provides methods and fields for predicting skin temperature.
    /// </summary>
    public class PredictSkinTemperature
    {
        /// <summary>
        /// Exponential model function: ti + (Ttarget - ti) * (1 - e^(-tau * t)).
        /// </summary>
        public static Func<double, double, double, double, double> ModelFunc = Ti;

        /// <summary>
        /// Y = Ti + (Ttarget-Ti)*(1-e^(-0.02*t))
        /// </summary>
        public static Func<double, double, double, double> ModelFunc1 = Ti; // ori

        /// <summary>
        /// rate=0.0165371258475277.
        /// </summary>
        public static Func<double, double, double, double> ModelFunc2 = Tiopt1; // opt 1

        /// <summary>
        /// rate=0.015384615384615385.
        /// </summary>
        public static Func<double, double, double, double> ModelFunc3 = Tiopt2; // opt 2

        /// <summary>
        /// rate=0.014285714285714285.
        /// </summary>
        public static Func<double, double, double, double> ModelFunc4 = Tiopt3; // opt 3

        /// <summary>
        /// Rates per unit of time: 0.02 = 1/50, 0.015384615... = 1/65, 0.014285714... = 1/70. Each
        /// rate shapes one of the four fixed-rate models, whose only free parameters are the
        /// initial and target temperatures.
        /// </summary>
        private const double RateOriginal = 0.02;
        private const double RateOpt1 = 0.0165371258475277;
        private const double RateOpt2 = 0.015384615384615385;
        private const double RateOpt3 = 0.014285714285714285;

        /// <summary>
        /// Number of readings needed before any fit runs. It also sets how many leading samples
        /// InitModels marks valid.
        /// </summary>
        private static int _maxCalculationTime = 10;
        private Tuple<double, double> Params { get; set; }
        private Tuple<double, double> Params1 { get; set; }

        private Tuple<double, double> Params2 { get; set; }
        private Tuple<double, double> Params3 { get; set; }
        private int TMax;
        private int _windowStart;

        public double _tau;

        /// <summary>
        /// Sample order matters: the window and the first and last valid times assume readings
        /// arrive in time order.
        /// </summary>
        private List<TemperatureSample> _DataSamples = new List<TemperatureSample>();
        private List<double> _T1;
        private List<double> _T1_1;
        private List<double> _T1_2;
        private List<double> _T1_3;
        private List<double> _T1Res;
        private List<double> _T1Err1;
        private List<double> _T1Err1_1;
        private List<double> _T1Err1_2;
        private List<double> _T1Err1_3;
        private List<double> _T1Err2;
        private List<double> _T1Err2_1;
        private List<double> _T1Err2_2;
        private List<double> _T1Err2_3;
        private List<int> _nValid;

        /// <summary>
        /// Gets or sets the time constant.
        /// </summary>
        public double Tau
        {
            get => _tau;
            set => _tau = value;
        }

        /// <summary>
        /// Gets the number of samples.
        /// </summary>
        public int NumberOfSamples => DataSamples.Count;

        /// <summary>
        /// Gets or sets the data samples.
        /// </summary>
        public List<TemperatureSample> DataSamples
        {
            get => _DataSamples;
            set => _DataSamples = value;
        }

        /// <summary>
        /// Gets or sets the list of raw temperature value at final time.
        /// </summary>
        public List<double> T1
        {
            get => _T1;
            set => _T1 = value;
        }

        /// <summary>
        /// Gets or sets the list of raw temperature value at final time.
        /// </summary>
        public List<double> T1_1
        {
            get => _T1_1;
            set => _T1_1 = value;
        }

        /// <summary>
        /// Gets or sets the list of raw temperature value at final time.
        /// </summary>
        public List<double> T1_2
        {
            get => _T1_2;
            set => _T1_2 = value;
        }

        /// <summary>
        /// Gets or sets the list of raw temperature value at final time.
        /// </summary>
        public List<double> T1_3
        {
            get => _T1_3;
            set => _T1_3 = value;
        }

        /// <summary>
        /// Gets or sets the list of residue value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Res
        {
            get => _T1Res;
            set => _T1Res = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (upperside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err1
        {
            get => _T1Err1;
            set => _T1Err1 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (upperside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err1_1
        {
            get => _T1Err1_1;
            set => _T1Err1_1 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (upperside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err1_2
        {
            get => _T1Err1_2;
            set => _T1Err1_2 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (upperside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err1_3
        {
            get => _T1Err1_3;
            set => _T1Err1_3 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (downside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err2
        {
            get => _T1Err2;
            set => _T1Err2 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (downside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err2_1
        {
            get => _T1Err2_1;
            set => _T1Err2_1 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (downside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err2_2
        {
            get => _T1Err2_2;
            set => _T1Err2_2 = value;
        }

        /// <summary>
        /// Gets or sets the list of standard error (downside) value at raw temperature value at final time.
        /// </summary>
        public List<double> T1Err2_3
        {
            get => _T1Err2_3;
            set => _T1Err2_3 = value;
        }

        /// <summary>
        /// Gets or sets the list of the number of valid data value at raw temperature value at final time.
        /// </summary>
        public List<int> nValid
        {
            get =>_nValid;
            set => _nValid = value;
        }

        /// <summary>
        /// Get the number of part or full data.
        /// </summary>
        public int nData => DataSamples?.Count ?? 0;


        /// <summary>
        /// This method adds value and calculate when the number of data is over 9 (<see cref="_maxCalculationTime"/>).
        /// </summary>
        /// <param name="t"></param>
        private void Add(TemperatureSample t)
        {
            DataSamples.Add(t);
            
            // 데이터 개수 확인
            if (nData < _maxCalculationTime)
                return;
            
            // Fitting starts at the tenth reading. Result lists are created only at that point, so
            // they stay null while fewer readings exist.
            if (nData == _maxCalculationTime)
            {
                InitModels();
            }
            
            // Sliding window: only the newest TMax readings are flagged valid before refitting.
            // For example, with TMax = 30 and 35 readings, readings 0 to 4 are turned off for all
            // four models.
            var decNum = nData - TMax;
            _windowStart = Math.Max(decNum, 0);
            if (decNum > 0)
                for (var i = 0; i < decNum; i++)
                {
                    DataSamples[i].IsValid = false;
                    DataSamples[i].IsValid_1 = false;
                    DataSamples[i].IsValid_2 = false;
                    DataSamples[i].IsValid_3 = false;
                }
            EstimatePredictModels();
        }


        /// <summary>
        /// This method adds value and calculate when the number of data is over 9 (<see cref="_maxCalculationTime"/>).
        /// </summary>
        /// <param name="time"></param>
        /// <param name="temperature"></param>
        public void AddValue(double time, double temperature)
        {
            Add(new TemperatureSample(time, temperature, isValid: true));
        }

        /// <summary>
        /// 이 메서드는 클래스 생성자를 통해 미리 측정된 샘플 데이터를 추가하는 방식을 이용합니다.
        /// </summary>
        /// <param name="t_s">time in seconds</param>
        /// <param name="t_C">temperature in Celsius</param>
        /// <param name="tMax"></param>
        /// <exception cref="ArgumentException"></exception>
        public PredictSkinTemperature(double[] t_s, double[] t_C, int tMax = 45)
        {
            if (t_s == null || t_C == null)
                throw new ArgumentException("값은 null 이 될 수 없습니다.");
            
            if (DataSamples == null)
                DataSamples = new List<TemperatureSample>();

            for (var i = 0; i < t_s.Length; i++)
                DataSamples.Add(new TemperatureSample(t_s[i], t_C[i]));

            // Catches a temperature array longer than the time array. Samples are built from
            // t_s.Length, so the counts differ only in that case.
            if (nData != t_C.Length)
                throw new ArgumentException(@"t와 x의 개수가 다릅니다!");


            // TMax is stored for later streamed additions. Bulk-loaded data is fitted as a whole,
            // with no window applied here.
            TMax = tMax;
            // With fewer than 10 readings, nothing is fitted and the result lists stay null.
            if (nData < _maxCalculationTime) return;

            InitModels();
            EstimatePredictModels();
        }

        /// <summary>
        /// 이 메서드는 사전조건없이 클래스에 한개의 온도 샘플을 추가하는 방식을 이용합니다.
        /// </summary>
        /// <param name="tau"></param>
        /// <param name="tMax"></param>
        public PredictSkinTemperature(double tau = 0.02, int tMax = 30)
        {
            // The default tau 0.02 equals RateOriginal. TMax defaults to 30 here but to 45 in the
            // bulk constructor.
            _tau = tau;
            TMax = tMax;
            if (DataSamples == null)
                DataSamples = new List<TemperatureSample>();
        }

        private static double Ti(double ti, double Ttarget, double t, double tau)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-tau * t));
        }

        private double ModelValue(double ti, double Ttarget, double t, double tau)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-tau * t));
        }

        private static double Ti(double ti, double Ttarget, double t)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-t * RateOriginal));
        }

        private static double Tiopt1(double ti, double Ttarget, double t)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-t * RateOpt1));
        }

        private static double Tiopt2(double ti, double Ttarget, double t)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-t * RateOpt2));
        }

        private static double Tiopt3(double ti, double Ttarget, double t)
        {
            return ti + (Ttarget - ti) * (1.0 - Math.Exp(-t * RateOpt3));
        }

        /// <summary>
        /// Solves for the curve that passes through value ti at time t1 and value Tt at time t2
        /// with rate p. With a = 1 - e^(-p*t), T2 - T1 = (ti - Tt) / (a1 - a2). T1 then follows
        /// from ti = T1 + (T2 - T1) * a1. Item1 is the initial value and Item2 the target. t1 must
        /// be nonzero and differ from t2, or a denominator becomes zero.
        /// </summary>
        private Tuple<double,double> MyModelfunc(double t1, double t2, double ti, double Tt,double p)
        {
            var T1 = ti - (ti - Tt) / (1d - (1d - Math.Exp(-t2 * p)) / (1d - Math.Exp(-t1 * p)));
            var T2 = T1 + (ti - Tt)  /(1d - Math.Exp(-t1 * p) - (1d - Math.Exp(-t2 * p)));

            return new Tuple<double, double>(T1, T2);
        }

        private void InitModels()
        {
            // Marks the first 10 readings valid for every model. That many samples must already
            // exist, which Add and the constructor ensure before calling.
            for (var i = 0; i < _maxCalculationTime; i++)
            {
                DataSamples[i].IsValid = true;
                DataSamples[i].IsValid_1 = true;
                DataSamples[i].IsValid_2 = true;
                DataSamples[i].IsValid_3 = true;
            }

            // 기존 선언 객체 초기화
            T1 = new List<double>();
            T1Res = new List<double>();
            T1Err1 = new List<double>();
            T1Err2 = new List<double>();
            nValid = new List<int>();

            T1_1 = new List<double>();
            T1Err1_1 = new List<double>();
            T1Err2_1 = new List<double>();

            T1_2 = new List<double>();
            T1Err1_2 = new List<double>();
            T1Err2_2 = new List<double>();

            T1_3 = new List<double>();
            T1Err1_3 = new List<double>();
            T1Err2_3 = new List<double>();
        }

        private void EstimatePredictModels()
        {
            var dataCount = NumberOfSamples;

            var Params = new Tuple<double, double>(0, 0);
            var tempEstRemoveOut = new double[dataCount];
            double tempResidue;
            var tempIsValid = new bool[dataCount];

            // Time and temperature arrays are shared by all four fits. Each model keeps its own
            // validity flags and parameter pair, so outlier decisions never cross between models.
            var tempTime = DataSamples.Select(k => k.Time).ToArray();
            var tempTemps = DataSamples.Select(k => k.Temperature).ToArray();

            // 오리지널
            var validOriginal = DataSamples.Select(k => k.IsValid).ToArray();
            var validOpt1 = DataSamples.Select(k => k.IsValid_1).ToArray();
            var validOpt2 = DataSamples.Select(k => k.IsValid_2).ToArray();
            var validOpt3 = DataSamples.Select(k => k.IsValid_3).ToArray();
            // Passing this.Params warm-starts the fit from the previous call's result. It is null
            // on the first call, which makes EstimatePredictModel guess from the data.
            EstimatePredictModel(out Params, out tempEstRemoveOut, out tempResidue, out tempIsValid, tempTime, tempTemps, this.Params, validOriginal);
            this.Params = new Tuple<double, double>(Params.Item1, Params.Item2);

            for (var i = 0; i < dataCount; i++)
                DataSamples[i].IsValid = tempIsValid[i];

            // When a model leaves no valid reading, the method returns here. The later models then
            // get no new entry this round, so their lists fall behind the earlier ones.
            if (DataSamples.Find(k => k.IsValid) is null)
                return;

            var index = new[]
            {
                DataSamples.Find(k => k.IsValid).Time,
                DataSamples.FindLast(k => k.IsValid).Time
            };

            // The fitted curve is evaluated at the first and last valid times; the ±3*RMS band is
            // centred on these two values.
            var temp = new[]
            {
                Ti(Params.Item1, Params.Item2, index[0]),
                Ti(Params.Item1, Params.Item2, index[1])
            };

            // Lower bound: the first valid point moves up by 3*RMS and the last moves down by
            // 3*RMS. The refit curve then has a lower target. The upper bound mirrors this.
            var tempLb = new[] { temp[0] + tempResidue * 3, temp[1] - tempResidue * 3 };

            var dLb = MyModelfunc(index[0], index[1], tempLb[0], tempLb[1], RateOriginal);

            var tempUb = new[] { temp[0] - tempResidue * 3, temp[1] + tempResidue * 3 };

            var dUb = MyModelfunc(index[0], index[1], tempUb[0], tempUb[1], RateOriginal);

            // At t = 1000 the exponential term is negligible; for example, e^(-0.02*1000) is about
            // 2e-9. The differences below are therefore effectively differences between target
            // temperatures.
            var t1 = 1000;

            var errLb = Ti(dLb.Item1, dLb.Item2, t1) - Ti(Params.Item1, Params.Item2, t1);
            var errUb = Ti(dUb.Item1, dUb.Item2, t1) - Ti(Params.Item1, Params.Item2, t1);


            // T1, T1Res, T1Err1, T1Err2 and nValid gain one entry per call together, which keeps
            // them index-aligned.
            T1.Add(Params.Item2);
            T1Res.Add(tempResidue);
            T1Err1.Add(errUb);
            T1Err2.Add(errLb);
            // Counts the validity flags the fit just produced.
            nValid.Add(tempIsValid.Where(k=>k).Count());


            EstimatePredictModel(out Params, out tempEstRemoveOut, out tempResidue, out tempIsValid, tempTime,
                tempTemps, this.Params1, validOpt1, Model.Opt1);
            this.Params1 = new Tuple<double, double>(Params.Item1, Params.Item2);

            for (var i = 0; i < dataCount; i++)
                DataSamples[i].IsValid_1 = tempIsValid[i];
            if (DataSamples.Find(k => k.IsValid_1) is null)
                return;


            index = new[]
            {
                DataSamples.Find(k => k.IsValid_1).Time,
                DataSamples.FindLast(k => k.IsValid_1).Time
            };

            temp = new[]
            {
                Tiopt1(Params.Item1, Params.Item2, index[0]),
                Tiopt1(Params.Item1, Params.Item2, index[1])
            };


            tempLb = new[] { temp[0] + tempResidue * 3, temp[1] - tempResidue * 3 };

            dLb = MyModelfunc(index[0], index[1], tempLb[0], tempLb[1], RateOpt1);

            tempUb = new[] { temp[0] - tempResidue * 3, temp[1] + tempResidue * 3 };

            dUb = MyModelfunc(index[0], index[1], tempUb[0], tempUb[1], RateOpt1);

            t1 = 1000;

            errLb = Tiopt1(dLb.Item1, dLb.Item2, t1) - Tiopt1(Params.Item1, Params.Item2, t1);
            errUb = Tiopt1(dUb.Item1, dUb.Item2, t1) - Tiopt1(Params.Item1, Params.Item2, t1);


            T1_1.Add(Params.Item2);
            T1Err1_1.Add(errUb);
            T1Err2_1.Add(errLb);


            EstimatePredictModel(out Params, out tempEstRemoveOut, out tempResidue, out tempIsValid, tempTime,
                tempTemps, this.Params2, validOpt2, Model.Opt2);
            this.Params2 = new Tuple<double, double>(Params.Item1, Params.Item2);

            for (var i = 0; i < dataCount; i++)
                DataSamples[i].IsValid_2 = tempIsValid[i];
            if (DataSamples.Find(k => k.IsValid_2) is null)
                return;


            index = new[]
            {
                DataSamples.Find(k => k.IsValid_2).Time,
                DataSamples.FindLast(k => k.IsValid_2).Time
            };

            temp = new[]
            {
                Tiopt2(Params.Item1, Params.Item2, index[0]),
                Tiopt2(Params.Item1, Params.Item2, index[1])
            };


            tempLb = new[] { temp[0] + tempResidue * 3, temp[1] - tempResidue * 3 };

            dLb = MyModelfunc(index[0], index[1], tempLb[0], tempLb[1], RateOpt2);

            tempUb = new[] { temp[0] - tempResidue * 3, temp[1] + tempResidue * 3 };

            dUb = MyModelfunc(index[0], index[1], tempUb[0], tempUb[1], RateOpt2);

            t1 = 1000;

            errLb = Tiopt2(dLb.Item1, dLb.Item2, t1) - Tiopt2(Params.Item1, Params.Item2, t1);
            errUb = Tiopt2(dUb.Item1, dUb.Item2, t1) - Tiopt2(Params.Item1, Params.Item2, t1);


            T1_2.Add(Params.Item2);
            T1Err1_2.Add(errUb);
            T1Err2_2.Add(errLb);


            EstimatePredictModel(out Params, out tempEstRemoveOut, out tempResidue, out tempIsValid, tempTime,
                tempTemps, this.Params3, validOpt3, Model.Opt3);
            this.Params3 = new Tuple<double, double>(Params.Item1, Params.Item2);

            for (var i = 0; i < dataCount; i++)
                DataSamples[i].IsValid_3 = tempIsValid[i];
            if (DataSamples.Find(k => k.IsValid_3) is null)
                return;


            index = new[]
            {
                DataSamples.Find(k => k.IsValid_3).Time,
                DataSamples.FindLast(k => k.IsValid_3).Time
            };

            temp = new[]
            {
                Tiopt3(Params.Item1, Params.Item2, index[0]),
                Tiopt3(Params.Item1, Params.Item2, index[1])
            };


            tempLb = new[] { temp[0] + tempResidue * 3, temp[1] - tempResidue * 3 };

            dLb = MyModelfunc(index[0], index[1], tempLb[0], tempLb[1], RateOpt3);

            tempUb = new[] { temp[0] - tempResidue * 3, temp[1] + tempResidue * 3 };

            dUb = MyModelfunc(index[0], index[1], tempUb[0], tempUb[1], RateOpt3);

            t1 = 1000;

            errLb = Tiopt3(dLb.Item1, dLb.Item2, t1) - Tiopt3(Params.Item1, Params.Item2, t1);
            errUb = Tiopt3(dUb.Item1, dUb.Item2, t1) - Tiopt3(Params.Item1, Params.Item2, t1);


            T1_3.Add(Params.Item2);
            T1Err1_3.Add(errUb);
            T1Err2_3.Add(errLb);
        }


        /// <summary>
        /// Fits one model with iterative outlier rejection. Each pass fits only the readings
        /// currently flagged valid, then re-flags every reading, including ones dropped earlier. A
        /// reading stays valid when its absolute residual is under twice the Huber location of all
        /// absolute residuals. Passes stop once the flags no longer change, or after 11 passes
        /// (iter runs from 10 down to 0). The outputs are the fitted (initial, target) pair, the
        /// residuals of the valid readings, their RMS, and the final flags.
        /// </summary>
        private void EstimatePredictModel(out Tuple<double, double> Params, out double[] tempEst, out double tempResidue,
            out bool[] tempIsValid,
            double[] times, double[] temperatures, Tuple<double, double> Param = null, bool[] tempIsValidInput = null,
            Model _Model = Model.Original)
        {
            if (times == null || temperatures == null)
                throw new ArgumentException("값은 null 이 될 수 없습니다.");


            var MaxIter = 10; // iteration
            var data_dim = times.Length;
            Params = new Tuple<double, double>(double.NaN, double.NaN);
            tempEst = new double[data_dim];
            tempResidue = double.NaN;
            tempIsValid = new bool[data_dim];
            var tempIsValid_1 = new bool[data_dim];

            var shortCount = 2;

            if (tempIsValidInput == null)
                tempIsValidInput = Enumerable.Repeat(true, data_dim).ToArray();
            tempIsValidInput.CopyTo(tempIsValid, 0);

            var min_len = tempIsValid.Where(k => k).Count();

            var tempOp_Param = new double[min_len];
            var tempOp_Value = new double[min_len];
            var j = 0;
            for (var i = 0; i < data_dim; i++)
            {
                if (tempIsValidInput[i])
                {
                    tempOp_Param[j] = times[i];
                    tempOp_Value[j] = temperatures[i];
                    j++;
                }
            }


            // Without a warm start, the first and last valid temperatures serve as the initial and
            // target guesses. This needs at least one valid reading; otherwise j - 1 is -1 and
            // indexing throws.
            if (Param == null) Param = new Tuple<double, double>(tempOp_Value[0], tempOp_Value[j - 1]);

            for (var iter = MaxIter; iter >= 0; iter--)
            {
                tempOp_Param = new double[min_len];
                tempOp_Value = new double[min_len];
                j = 0;
                for (var i = 0; i < data_dim; i++)
                {
                    if (tempIsValid[i])
                    {
                        tempOp_Param[j] = times[i];
                        tempOp_Value[j] = temperatures[i];
                        j++;
                    }
                }

                // Math.NET's Fit.Curve adjusts both parameters for the chosen fixed-rate model,
                // with a 1e-8 tolerance and at most 1000 iterations.
                try
                {
                    if (_Model == Model.Original)
                    {
                        Params = MathNet.Numerics.Fit.Curve(tempOp_Param, tempOp_Value, ModelFunc1, Param.Item1,
                            Param.Item2, 1E-08, 1000);
                    }
                    else if (_Model == Model.Opt1)
                    {
                        Params = MathNet.Numerics.Fit.Curve(tempOp_Param, tempOp_Value, ModelFunc2, Param.Item1,
                            Param.Item2,
                            1E-08, 1000);
                    }
                    else if (_Model == Model.Opt2)
                    {
                        Params = MathNet.Numerics.Fit.Curve(tempOp_Param, tempOp_Value, ModelFunc3, Param.Item1,
                            Param.Item2, 1E-08, 1000);
                    }
                    else if (_Model == Model.Opt3)
                    {
                        Params = MathNet.Numerics.Fit.Curve(tempOp_Param, tempOp_Value, ModelFunc4, Param.Item1,
                            Param.Item2, 1E-08, 1000);
                    }
                }
                catch (Exception)
                {
                    // If the fit throws, Params keeps the last successful pass's result. If no
                    // pass has succeeded yet, it falls back to the starting guess, so Params is
                    // never NaN afterwards.
                    if (double.IsNaN(Params.Item1))
                        Params = new Tuple<double, double>(Param.Item1, Param.Item2);
                }


                tempEst = Res(tempOp_Param, tempOp_Value, Params, _Model);
                // RMS over the valid readings only. EstimatePredictModels uses three times this
                // value as the band that sets the error bounds.
                tempResidue =
                    MathNet.Numerics.Statistics.Statistics
                        .RootMeanSquare(tempEst);

                // Residuals are taken over all readings, not just valid ones, so a reading dropped
                // earlier can come back once the curve moves; readings before the window cannot.
                var tempAbsErr = Res(times, temperatures, Params, _Model).Select(Math.Abs).ToArray();
                var huber = new HuberKEstimator(tempAbsErr, 0.0001, 1.34);
                var mu = huber.mu; // tempMedian
                for (var i = 0; i < data_dim; i++)
                    tempIsValid_1[i] = i >= _windowStart && tempAbsErr[i] < mu * shortCount;

                if (tempIsValid.SequenceEqual(tempIsValid_1))
                    break;

                tempIsValid_1.CopyTo(tempIsValid, 0);
                min_len = tempIsValid.Where(k => k).Count();
            }

            // Flags from the last pass are copied whether or not the loop converged, so the
            // returned flags may not match the returned fit.
            tempIsValid_1.CopyTo(tempIsValid, 0);
            min_len = tempIsValid.Where(k => k).Count();
        }

        private double[] Res(double[] t, double[] x, Tuple<double, double> P, double T)
        {
            var len = t.Length;
            var tempEst = new double[len];
            for (var i = 0; i < len; i++)
                tempEst[i] = x[i] - Ti(P.Item1, P.Item2, T, t[i]);
            return tempEst;
        }

        /// <summary>
        /// Residual = observed temperature minus the chosen model at each time. The arrays must
        /// have equal length, indexed by t.
        /// </summary>
        private static double[] Res(double[] t, double[] x, Tuple<double, double> P, Model _Model = Model.Original)
        {
            var len = t.Length;
            var tempEst = new double[len];
            for (var i = 0; i < len; i++)
                if (_Model == Model.Original)
                    tempEst[i] = x[i] - Ti(P.Item1, P.Item2, t[i]);
                else if (_Model == Model.Opt1)
                    tempEst[i] = x[i] - Tiopt1(P.Item1, P.Item2, t[i]);
                else if (_Model == Model.Opt2)
                    tempEst[i] = x[i] - Tiopt2(P.Item1, P.Item2, t[i]);
                else if (_Model == Model.Opt3)
                    tempEst[i] = x[i] - Tiopt3(P.Item1, P.Item2, t[i]);
            return tempEst;
        }

        
        /// <summary>
        /// Selects which fixed rate constant the fit and residuals use.
        /// </summary>
        private enum Model
        {
            Original = 0,
            Opt1 = 1,
            Opt2 = 2,
            Opt3 = 3
        }
    }
}
