/*
 * Carries one vector record: a base name, a timestamp, the vector as a Geometry, and its three
 * variances and three pairwise covariances. These figures live in two three-element arrays, and
 * each named property reads or writes one fixed index. The full constructor and the properties
 * must therefore agree on that order.
 */
using System;

namespace GeoDataConverter
{
    public class VectorParameters
    {
        private string baseName;
        private DateTime dateTime;
        private Geometry coordinates;
        /// <summary>
        /// Indices 0, 1 and 2 hold X, Y and Z.
        /// </summary>
        private double[] variance = new double[3];
        /// <summary>
        /// Indices 0, 1 and 2 hold the XY, XZ and YZ pairs, matching the order of the last three
        /// constructor arguments.
        /// </summary>
        private double[] covariance = new double[3];

        /// <summary>
        /// The vector argument is stored as given, so the caller and this object share the same
        /// Geometry.
        /// </summary>
        public VectorParameters(string baseName, DateTime dateTime, Geometry vector, double varX, double varY, double varZ, double covarXY, double covarXZ, double covarYZ)
        {
            this.baseName = baseName;
            this.dateTime = dateTime;
            this.coordinates = vector;
            this.variance[0] = varX;
            this.variance[1] = varY;
            this.variance[2] = varZ;
            this.covariance[0] = covarXY;
            this.covariance[1] = covarXZ;
            this.covariance[2] = covarYZ;
        }

        /// <summary>
        /// Leaves baseName and coordinates null, dateTime at DateTime.MinValue, and all six
        /// variance and covariance figures at 0 until they are set through the properties.
        /// </summary>
        public VectorParameters()
        {
        }

        public string BaseName
        {
            get
            {
                return baseName;
            }
            set
            {
                baseName = value;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return dateTime;
            }
            set
            {
                dateTime = value;
            }
        }

        public Geometry Coordinates
        {
            get
            {
                return coordinates;
            }
            set
            {
                coordinates = value;
            }
        }

        /// <summary>
        /// Both arrays are created together with the object, so these accessors cannot go out of
        /// range.
        /// </summary>
        public double VarianceX
        {
            get
            {
                return variance[0];
            }
            set
            {
                variance[0] = value;
            }
        }

        public double VarianceY
        {
            get
            {
                return variance[1];
            }
            set
            {
                variance[1] = value;
            }
        }

        public double VarianceZ
        {
            get
            {
                return variance[2];
            }
            set
            {
                variance[2] = value;
            }
        }

        public double CovarianceXY
        {
            get
            {
                return covariance[0];
            }
            set
            {
                covariance[0] = value;
            }
        }

        public double CovarianceXZ
        {
            get
            {
                return covariance[1];
            }
            set
            {
                covariance[1] = value;
            }
        }

        public double CovarianceYZ
        {
            get
            {
                return covariance[2];
            }
            set
            {
                covariance[2] = value;
            }
        }
    }
}
