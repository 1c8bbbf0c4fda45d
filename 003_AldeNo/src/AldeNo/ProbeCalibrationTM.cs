using MathNet.Numerics.LinearAlgebra;

namespace AldeNo
{
    /// <summary>
    /// Holds per-probe offset grids of rows by cols; the Get methods copy them into MathNet
    /// matrices.
    /// </summary>
    public class ProbeCalibrationTM
    {
        private readonly uint nCols_;

        /// <summary>
        /// Gets the number of columns of the matrix.
        /// </summary>
        /// <value>The columns.</value>
        public uint nCols
        {
            get
            {
                return nCols_;
            }
        }
        private readonly uint nRows_;

        /// <summary>
        /// Gets the number of rows of the matrix.
        /// </summary>
        /// <value>The rows.</value>
        public uint nRows
        {
            get
            {
                return nRows_;
            }
        }

        /// <summary>
        /// The parameterless constructor leaves the arrays null and the dimensions 0, so the Get
        /// methods return empty matrices.
        /// </summary>
        public ProbeCalibrationTM()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see>
        ///     <cref>AldeNo.ProbeCalibrationTM</cref>
        /// </see> class.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="cols">The cols.</param>
        public ProbeCalibrationTM(uint rows, uint cols)
        {
            nRows_ = rows;
            nCols_ = cols;
            // All three arrays get the same dimensions. The setters below do not check this, but
            // the Get methods index with nRows and nCols.
            Toffs = new double [rows, cols];
            rHoffs = new double[rows, cols];
            dist = new double[rows, cols];
        }

        private double[,] Toffs_;

        /// <summary>
        /// Gets or sets the toffs.
        /// </summary>
        /// <value>The toffs.</value>
        public double[,] Toffs
        {
            get
            {
                return Toffs_;
            }
            set
            {
                Toffs_ = value;
            }
        }

        /// <summary>
        /// Gets the Toffs in a MatrixData form
        /// </summary>
        /// <returns></returns>
        public MathNet.Numerics.LinearAlgebra.Matrix<double> GetToffs()
        {
            // This copies the values, so changes to the returned matrix do not reach Toffs.
            MathNet.Numerics.LinearAlgebra.Matrix<double> output = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense((int)this.nRows, (int)this.nCols);
            for(int i = 0; i < this.nRows; i++)
            {
                for(int j = 0; j < this.nCols; j++)
                {
                    output[i, j] = Toffs_[i, j];
                }
            }
            return output;
        }

        private double[,] rHoffs_;

        /// <summary>
        /// Gets or sets the r ho offs.
        /// </summary>
        /// <value>The r ho offs.</value>
        public double[,] rHoffs
        {
            get
            {
                return rHoffs_;
            }
            set
            {
                rHoffs_ = value;
            }
        }

        /// <summary>
        /// Gets the rHoffs in a MatrixData form
        /// </summary>
        /// <returns></returns>
        public MathNet.Numerics.LinearAlgebra.Matrix<double> GetrHoffs()
        {
            // If rHoffs was replaced by a smaller array, this copy loop goes out of range.
            MathNet.Numerics.LinearAlgebra.Matrix<double> output = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense((int)this.nRows, (int)this.nCols);
            for (int i = 0; i < this.nRows; i++)
            {
                for (int j = 0; j < this.nCols; j++)
                {
                    output[i, j] = rHoffs_[i, j];
                }
            }
            return output;
        }


        private double[,] dist_;

        /// <summary>
        /// Gets or sets the dist.
        /// </summary>
        /// <value>The dist.</value>
        public double[,] dist
        {
            get
            {
                return dist_;
            }
            set
            {
                dist_ = value;
            }
        }

        /// <summary>
        /// Gets the dist in a MatrixData form
        /// </summary>
        /// <returns></returns>
        public MathNet.Numerics.LinearAlgebra.Matrix<double> GetDist()
        {
            // dist is copied the same way as Toffs, into a new matrix sized from nRows and nCols.
            MathNet.Numerics.LinearAlgebra.Matrix<double> output = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.Dense((int)this.nRows, (int)this.nCols);
            for (int i = 0; i < this.nRows; i++)
            {
                for (int j = 0; j < this.nCols; j++)
                {
                    output[i, j] = dist_[i, j];
                }
            }
            return output;
        }
    }

    
}
