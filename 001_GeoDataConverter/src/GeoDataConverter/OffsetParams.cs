/*
 * Holds the inputs for one offset under a chosen mode: one or two reference points, hd values,
 * and, in the single-point form, az and ce. Whatever a constructor leaves out keeps its default.
 * So hd[1] stays 0 unless two hd values are given, and az and ce stay 0 in both two-point forms.
 */
namespace GeoDataConverter
{
    public class OffsetParams
    {
        private OffsetModeEnum offsetMethod;
        /// <summary>
        /// Every constructor assigns both slots; the single-point form sets slot 1 to null, so
        /// readers must check it before use.
        /// </summary>
        private Geometry[] offsetCoordinates = new Geometry[] { new Geometry(3), new Geometry(3) };
        private double az;
        private double ce;
        private double[] hd = new double[2];

        public OffsetParams(OffsetModeEnum offsetMethod, Geometry offsetPoint, double az, double ce, double hd)
        {
            this.offsetMethod = offsetMethod;
            this.offsetCoordinates[0] = offsetPoint;
            this.offsetCoordinates[1] = null;
            this.az = az;
            this.ce = ce;
            this.hd[0] = hd;
        }

        public OffsetParams(OffsetModeEnum offsetMethod, Geometry offsetPoint1, Geometry offsetPoint2, double hd1, double hd2)
        {
            this.offsetMethod = offsetMethod;
            this.offsetCoordinates[0] = offsetPoint1;
            this.offsetCoordinates[1] = offsetPoint2;
            this.hd[0] = hd1;
            this.hd[1] = hd2;
        }

        public OffsetParams(OffsetModeEnum offsetMethod, Geometry offsetPoint1, Geometry offsetPoint2, double hd)
        {
            this.offsetMethod = offsetMethod;
            this.offsetCoordinates[0] = offsetPoint1;
            this.offsetCoordinates[1] = offsetPoint2;
            this.hd[0] = hd;
        }

        public OffsetModeEnum OffsetMethod
        {
            get
            {
                return this.offsetMethod;
            }

            set
            {
                this.offsetMethod = value;
            }
        }

        /// <summary>
        /// Returns the internal array, as Hd does, so element writes by a caller change this
        /// object.
        /// </summary>
        public Geometry[] OffsetCoordinates
        {
            get
            {
                return this.offsetCoordinates;
            }
        }

        public double[] Hd
        {
            get
            {
                return this.hd;
            }
        }

        public double Az
        {
            get
            {
                return this.az;
            }

            set
            {
                this.az = value;
            }
        }

        public double Ce
        {
            get
            {
                return this.ce;
            }

            set
            {
                this.ce = value;
            }
        }
    }
    
}
