using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using App.Resources;

namespace JALDATIX
{
    /// <summary>
    /// A probe reading; Value holds one or more numbers and State holds the probe status flags that
    /// came with them.
    /// </summary>
    public class ProbeMeasureValue
    {
        public double[] Value { get; internal set; }
        public ProbeState State { get; internal set; }

        /// <summary>
        /// Sets <see cref="Value"/> and <see cref="State"/> of this instance.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="state">The state.</param>
        internal ProbeMeasureValue(ProbeState state, params double[] value)
        {
            // The params array is kept as passed, so a call with no values stores an empty array.
            Value = value;
            State = state;
        }
    }

    /// <summary>
    /// Extends ProbeMeasureValue class to store additional information about calibrations check.
    /// </summary>
    public class ProbeCalibrationResult : ProbeMeasureValue
    {
        /// <summary>
        /// Sample sent by Open JALDATIX (for comparison with what sample is received as response from probe)
        /// </summary>
        public ProbeZeroOffsetXYZ CheckCalSample { get; set; }

        /// <summary>
        /// Sets <see cref="Value"/> and <see cref="State"/> of this instance.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="state">The state.</param>
        internal ProbeCalibrationResult(ProbeState state, params double[] value) : base(state, value)
        {
        }
    }

    /// <summary>
    /// Extends ProbeMeasureValue class to store additional information about TMHex data points.
    /// </summary>
    public class ProbeMeasureValueTMHex : ProbeMeasureValue
    {
        /// <summary>
        /// number of columns of TMHex sensor matrix (from TMHex temperature and humidity measurement)
        /// </summary>
        public uint nCols = 6;

        /// <summary>
        /// number of rows of TMHex sensor matrix (from TMHex temperature and humidity measurement)
        /// </summary>
        public uint nRows = 5;

        /// <summary>
        /// transepidermal water loss (from density gradients and diffusion coefficients)
        /// </summary>
        public double TEWL = double.NaN;

        /// <summary>
        /// error of <see cref="TEWL"/>
        /// </summary>
        public double TEWL_err = double.NaN;

        /// <summary>
        /// transepidermal heat loss (from temperature gradients and thermal diffusivity)
        /// </summary>
        public double TEHL = double.NaN;

        /// <summary>
        /// transepidermal heat loss (alternative computation, with water flux from Fick's first law)
        /// </summary>
        public double TEHLWL = double.NaN;

        /// <summary>
        /// absolute humidity at the skin surface
        /// </summary>
        public double cH2OSkin = double.NaN;

        /// <summary>
        /// absolute humidity in the ambient
        /// </summary>
        public double cH2OAmbient = double.NaN;

        /// <summary>
        /// Temperature mean value over TMHex sensor (centered at skin surface)
        /// </summary>
        public double TSkin = double.NaN;

        /// <summary>
        /// Temperature mean value of ambient (center sensor)
        /// </summary>
        public double TAmbient = double.NaN;

        /// <summary>
        /// Relative humidity mean value over TMHex sensor (centered at skin surface)
        /// </summary>
        public double rHSkin = double.NaN;

        /// <summary>
        /// Relative humidity mean value of ambient (center sensor)
        /// </summary>
        public double rHAmbient = double.NaN;

        /// <summary>
        /// With null T or rH, every cell is NaN. Otherwise T and rH are expected to hold exactly
        /// nRows1*nCols1 cells each, or the copy runs past Value.
        /// </summary>
        public ProbeMeasureValueTMHex(ProbeState state, uint nRows1 = 5, uint nCols1 = 6, double[,] T = null, double[,] rH = null) : base(state)
        {
            nCols = nCols1;
            nRows = nRows1;
            // Both sizes are unsigned, so the product wraps on overflow; the default 5x6 grid
            // gives 30 cells.
            uint len = nCols * nRows;

            if (T == null || rH == null)
            {
                // This gives two NaN blocks, temperature then humidity; the default grid gives 60
                // entries.
                Value = Enumerable.Repeat(double.NaN, (int)len * 2).ToArray();
                return;
            }

            // Layout: T occupies [0, len) and rH occupies [len, 2*len).
            Value = new double[len * 2];
            uint i = 0;
            // foreach walks a 2D array in row-major order, which matches the row*nCols+col
            // indexing used by GetT.
            foreach (var item in T)
                Value[i++] = item;

            foreach (var item in rH)
                Value[i++] = item;
        }

        /// <summary>
        /// Gives an empty 5x6 grid with every value NaN and a zero state.
        /// </summary>
        public ProbeMeasureValueTMHex() : base(new ProbeState(0))
        {
            nCols = 6;
            nRows = 5;
            uint len = nCols * nRows;

            Value = Enumerable.Repeat(double.NaN, (int)len * 2).ToArray();
        }

        /// <summary>
        /// Builds the grids through the shorter overload and then fills in the derived quantities;
        /// any quantity not passed stays NaN.
        /// </summary>
        public ProbeMeasureValueTMHex(ProbeState state, uint nRows1, uint nCols1, double[,] T, double[,] rH,
            double newTEWL = double.NaN,
            double newTEWL_err = double.NaN,
            double newTEHL = double.NaN,
            double newTEHLWL = double.NaN,
            double cH2OSkin = double.NaN,
            double cH2OAmbient = double.NaN,
            double rHSkin = double.NaN,
            double rHAmbient = double.NaN,
            double TSkin = double.NaN,
            double TAmbient = double.NaN) : this(state, nRows1, nCols1, T, rH)
        {
            TEWL = newTEWL;
            TEWL_err = newTEWL_err;
            TEHL = newTEHL;
            TEHLWL = newTEHLWL;
            this.cH2OSkin = cH2OSkin;
            this.cH2OAmbient = cH2OAmbient;
            this.rHSkin = rHSkin;
            this.rHAmbient = rHAmbient;
            this.TSkin = TSkin;
            this.TAmbient = TAmbient;
        }

        /// <summary>
        /// Copies the grids into new arrays, so the copy does not share Value storage with its
        /// source.
        /// </summary>
        public ProbeMeasureValueTMHex(ProbeMeasureValueTMHex source) : this(source.State, source.nRows, source.nCols, source.GetT_2DArray(), source.GetrH_2DArray(), source.TEWL, source.TEWL_err, source.TEHL, source.TEHLWL, source.cH2OSkin, source.cH2OAmbient, source.rHSkin, source.rHAmbient, source.TSkin, source.TAmbient)
        {
        }

        public double GetT(int row, int col)
        {
            // The row and column are checked one at a time, so one bad index cannot reach a cell
            // in a neighbouring row.
            if (row < 0 || row >= nRows) throw new IndexOutOfRangeException(ResourceStrings.Text119() + row.ToString() + ResourceStrings.Text120() + (nRows - 1).ToString() + ResourceStrings.Text121());
            if (col < 0 || col >= nCols) throw new IndexOutOfRangeException(ResourceStrings.Text122() + col.ToString() + ResourceStrings.Text120() + (nCols - 1).ToString() + ResourceStrings.Text121());

            // Row-major order; for example, row 1, col 2 on a 6-wide grid gives index 8.
            uint i = (uint)row * nCols + (uint)col;
            return Value[i];
        }
        public Matrix<double> GetT()
        {
            Matrix<double> res = Matrix<double>.Build.Dense((int)nRows, (int)nCols);
            for (int row = 0; row < nRows; row++)
            {
                for (int col = 0; col < nCols; col++)
                {
                    res[row, col] = GetT(row, col);
                }
            }
            return res;
        }
        public double[,] GetT_2DArray()
        {
            double[,] res = new double[nRows, nCols];
            for (int row = 0; row < nRows; row++)
            {
                for (int col = 0; col < nCols; col++)
                {
                    res[row, col] = GetT(row, col);
                }
            }
            return res;
        }
        public double GetrH(int row, int col)
        {
            if (row < 0 || row >= nRows) throw new IndexOutOfRangeException(ResourceStrings.Text119() + row.ToString() + ResourceStrings.Text120() + (nRows - 1).ToString() + ResourceStrings.Text121());
            if (col < 0 || col >= nCols) throw new IndexOutOfRangeException(ResourceStrings.Text122() + col.ToString() + ResourceStrings.Text120() + (nCols - 1).ToString() + ResourceStrings.Text121());

            // Skips the whole temperature block; for example, row 1, col 2 on a 5x6 grid gives
            // 8+30=38.
            uint i = (nCols * (uint)row + (uint)col) + nCols * nRows;
            return Value[i];
        }
        public Matrix<double> GetrH()
        {
            Matrix<double> res = Matrix<double>.Build.Dense((int)nRows, (int)nCols);
            for (int row = 0; row < nRows; row++)
            {
                for (int col = 0; col < nCols; col++)
                {
                    res[row, col] = GetrH(row, col);
                }
            }
            return res;
        }
        public double[,] GetrH_2DArray()
        {
            double[,] res = new double[nRows, nCols];
            for (int row = 0; row < nRows; row++)
            {
                for (int col = 0; col < nCols; col++)
                {
                    res[row, col] = GetrH(row, col);
                }
            }
            return res;
        }
    }
}
