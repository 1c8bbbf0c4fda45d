using System;
using System.Linq;

namespace AldeNo.PredictionTemperature
{
    /// <summary>
    /// Describes a single sample of temperature and time information.
    /// </summary>
    public class TemperatureSample
    {
        /// <summary>
        /// A null isValid sets all four flags to false.
        /// </summary>
        public TemperatureSample(double time, double temperature, bool? isValid = null)
        {
            this.time = time;
            this.temperature = temperature;
            isValid_0 = isValid ?? false;
            isValid_1 = isValid ?? false;
            isValid_2 = isValid ?? false;
            isValid_3 = isValid ?? false;
        }

        #region Properties
        private bool isValid_0;

        /// <summary>
        /// Gets / sets a flag indicating wether or not this sample is valid.
        /// </summary>
        public bool IsValid {
            get { return isValid_0; }
            set { isValid_0 = value; }
        }

        private bool isValid_1;

        /// <summary>
        /// Gets / sets a flag indicating wether or not this sample is valid.
        /// </summary>
        public bool IsValid_1 {
            get { return isValid_1; }
            set { isValid_1 = value; }
        }

        private bool isValid_2;

        /// <summary>
        /// Gets / sets a flag indicating wether or not this sample is valid.
        /// </summary>
        public bool IsValid_2 {
            get { return isValid_2; }
            set { isValid_2 = value; }
        }

        private bool isValid_3;

        /// <summary>
        /// Gets / sets a flag indicating wether or not this sample is valid.
        /// </summary>
        public bool IsValid_3 {
            get { return isValid_3; }
            set { isValid_3 = value; }
        }

        private double temperature;

        /// <summary>
        /// Temperature [K]
        /// </summary>
        public double Temperature {
            get { return temperature; }
            set { temperature = value; }
        }

        private double time;

        /// <summary>
        /// Absolute time [s]
        /// </summary>
        public double Time {
            get { return time; }
            set { time = value; }
        }

        #endregion
    }

    

    /// <summary>
    /// Encapsulates a sample i.e. one pair of T_C and T_S at the same point in time
    /// </summary>
    public class Sample
    {
        private readonly SampleCollection sampleCollection_;

        private readonly int index_;

        /// <summary>
        /// A view onto one index of the collection; it holds no values itself and reads and writes
        /// through the collection.
        /// </summary>
        public Sample(SampleCollection sampleCollection, int index)
        {
            sampleCollection_ = sampleCollection;
            index_ = index;
        }

        /// <summary>
        /// Gets / sets a flag indicating wether or not this sample is valid.
        /// </summary>
        public bool IsValid
        {
            // The explicit interface indexers pick which array of the collection is read or
            // written.
            get { return ((IValid)SampleCollection)[Index]; }
            set { ((IValid)SampleCollection)[Index] = value; }
        }

        /// <summary>
        /// T_C [K]
        /// </summary>
        public double Temperature
        {
            get { return ((ITemperature)SampleCollection)[Index]; }
            set { ((ITemperature)SampleCollection)[Index] = value; }
        }

        /// <summary>
        /// T_S [K]
        /// </summary>
        public double Time
        {
            get { return ((ITime)SampleCollection)[Index]; }
            set { ((ITime)SampleCollection)[Index] = value; }
        }

        public SampleCollection SampleCollection
        {
            get { return sampleCollection_; }
        }

        public int Index
        {
            get { return index_; }
        }
    }

    



    /// <summary>
    /// Encapsulates type TD<int>= SamplesAmount for varying sample amount</int>
    /// </summary>
    public class SampleCollection : IValid, ITemperature, ITime
    {
        /// <summary>
        /// Gets the Sample at given index.
        /// </summary>
        /// <value>The <see cref="Sample"/>.</value>
        /// <param name="index">Index.</param>
        public Sample this[int index] 
        {
            // Each access creates a new view object; the index is not range-checked until a
            // property is read.
            get { return new Sample(this, index); }
        }


        #region Properties

        /// <summary>
        /// Note the cross-over: T_C returns tc_ and T_S returns ts_, even though ts_ is declared
        /// next to T_C.
        /// </summary>
        private double[] ts_;

        /// <summary>
        /// Gets / sets a vector containing T_C [K]
        /// </summary>
        public double[] T_C {
            get { return tc_; }
            set { tc_ = value; }
        }

        private double[] tc_;

        /// <summary>
        /// Gets / sets a vector containing T_S [K]
        /// </summary>
        public double[] T_S {
            get { return ts_; }
            set { ts_ = value; }
        }

        private bool[] valid;

        internal bool[] Valid {
            get { return valid; }
            set { valid = value; }
        }

        bool IValid.this[int index] {
            get { return valid[index]; }
            set { valid[index] = value; }
        }

        double ITemperature.this[int index] {
            get { return tc_[index]; }
            set { tc_[index] = value; }
        }

        double ITime.this[int index] {
            get { return ts_[index]; }
            set { ts_[index] = value; }
        }

        #endregion

        public SampleCollection(double[] t_s, double[] t_c, bool[] valid = null)
        {
            tc_ = t_c;
            ts_ = t_s;
            // Without a validity array, every sample starts invalid; the length is taken from t_c.
            this.valid = valid != null ? valid : Enumerable.Repeat(false, t_c.Length).ToArray();
        }

        /// <summary>
        /// Nothing is added; the collection keeps its arrays unchanged.
        /// </summary>
        public void AddValues(double time, double value, bool isValid = true)
        {
                                
        }
    }


    /// <summary>
    /// Model parameters for two-temperature convection model.
    /// </summary>
    public class ParametersModel
    {
        /// <summary>
        /// Body core temperature.
        /// </summary>
        public double T0 {get; internal set;}

        /// <summary>
        /// Body shell temperature.
        /// </summary>
        public double T1 { get; internal set; }

        /// <summary>
        /// Tau. Time constant.
        /// </summary>
        public double Tau { get; internal set; }

        #region constructors

        public ParametersModel(double t0, double t1, double tau)
        {
            T0 = t0;
            T1 = t1;
            Tau = tau;
        }

        #endregion
    }
}
