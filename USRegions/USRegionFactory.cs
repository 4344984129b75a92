/*
 * Builds an ultrasound region object from one data row and converts pixel coordinates inside that
 * region into physical values. The factory reads the RegionSpatialFormat column and picks the 2D,
 * spectral or M-mode subclass. Each subclass passes the row to the base constructor, which parses
 * every column once into protected fields. Callers then use CalculateCalibratedPoint, which each
 * subclass overrides with its own offset and unit scaling. Any other format makes the factory
 * return null, so callers must check the result.
 */
using System;
using DICOMIZERInterfaces;
using System.Data;
using System.Drawing;


namespace USRegions
{
    public static class USRegionFactory
    {


        /// <summary>
        /// Returns null for any spatial format other than TwoD, Spectral or MMode. A DBNull or
        /// non-numeric RegionSpatialFormat makes Convert.ToInt32 throw before any region is built.
        /// </summary>
        public static IUSRegion CreateUSRegion(DataRow reg)
        {
            IUSRegion gen_region = null;

            switch ((RegionSpatialFormatEnum)Convert.ToInt32(reg["RegionSpatialFormat"]))
            {
                case RegionSpatialFormatEnum.TwoD:
                    
                            // The row is parsed again in the base constructor, so every column it
                            // reads must be present and convertible, or construction throws.
                            gen_region = new TwoDUSRegion(reg);
                   
                    break;

                case RegionSpatialFormatEnum.Spectral:
                 
                            gen_region = new DopplerUSRegion(reg);
                    
                    break;
                case RegionSpatialFormatEnum.MMode:

                            gen_region = new MModeUSRegion(reg);

                    break;
            }


            return gen_region;
        }
    }

    /// <summary>
    /// Holds the calibration values of one region, parsed from the row. The fields are protected so
    /// the subclass overrides can read them directly.
    /// </summary>
    public class USRegion : IUSRegion
    {
        /// <summary>
        /// Stored as origin plus size, not as two corners.
        /// </summary>
        protected RectangleF RegionLocation;
        protected PhysicalUnitDirections PhysicalUnitsDirectionX;
        protected PhysicalUnitDirections PhysicalUnitsDirectionY;
        protected PointF PhysicalDelta;
        protected PointF ReferencePixel;
        protected PointF ReferencePixelPhysicalValue;
        protected RegionSpatialFormatEnum RegionSpatialFormat;
        protected RegionDataTypeEnum RegionDataType;
        protected double TransducerFrequency;
        protected double PulseRepetitionFrequency;
        protected double DopplerCorrectionAngle;
        protected double SteeringAngle;
        protected PointF DopplerSampleVolumePosition;
        protected RectangleF TMLinePosition;
        /// <summary>
        /// Kept as the raw integer from the row, with no decoding.
        /// </summary>
        protected int RegionFlags;

       
       
        
        public RegionSpatialFormatEnum RegionSpatialFormatValue { get { return RegionSpatialFormat; }}
        public RegionDataTypeEnum RegionDataTypeValue { get { return RegionDataType; } }
        public System.Drawing.RectangleF RegionLocationValue { get { return RegionLocation; } }
        public PointF RegionReferencePixel { get { return ReferencePixel; } }
        public PhysicalUnitDirections RegionPhysicalUnitsDirectionX { get { return PhysicalUnitsDirectionX; } }
        public PointF RegionPhysicalDelta { get { return PhysicalDelta; } }
        /// <summary>
        /// Derived from the stored format, so it matches the subclass the factory chose.
        /// </summary>
        public bool IsTwoD { get { return RegionSpatialFormatValue == RegionSpatialFormatEnum.TwoD; } }




        public USRegion(DataRow reg)
        {
            // Width and height come from max minus min. For example, MinX0 10 and MaxX1 110 give X
            // 10 and width 100.
            RegionLocation = new RectangleF((float)Convert.ToDouble(reg["RegionLocationMinX0"]),
                                            (float)Convert.ToDouble(reg["RegionLocationMinY0"]),
                                            (float)Convert.ToDouble(reg["RegionLocationMaxX1"])-(float)Convert.ToDouble(reg["RegionLocationMinX0"]),
                                            (float)Convert.ToDouble(reg["RegionLocationMaxY1"]) - (float)Convert.ToDouble(reg["RegionLocationMinY0"]));


            PhysicalUnitsDirectionX = (PhysicalUnitDirections)Convert.ToInt32(reg["PhysicalUnitsXDirection"]);
            PhysicalUnitsDirectionY = (PhysicalUnitDirections)Convert.ToInt32(reg["PhysicalUnitsYDirection"]);

            PhysicalDelta = new PointF((float)Convert.ToDouble(reg["PhysicalDeltaX"]), (float)Convert.ToDouble(reg["PhysicalDeltaY"]));
            ReferencePixel = new PointF((float)Convert.ToDouble(reg["ReferencePixelX0"]), (float)Convert.ToDouble(reg["ReferencePixelY0"]));
            ReferencePixelPhysicalValue = new PointF((float)Convert.ToDouble(reg["ReferencePixelPhysicalValueX"]), (float)Convert.ToDouble(reg["ReferencePixelPhysicalValueY"]));

            RegionSpatialFormat = (RegionSpatialFormatEnum)Convert.ToInt32(reg["RegionSpatialFormat"]);
            RegionDataType = (RegionDataTypeEnum)Convert.ToInt32(reg["RegionDataType"]);

            TransducerFrequency = Convert.ToDouble(reg["TransducerFrequency"]);
            PulseRepetitionFrequency = Convert.ToDouble(reg["PulseRepetitionFrequency"]);

            DopplerCorrectionAngle = Convert.ToDouble(reg["DopplerCorrectionAngle"]);
            SteeringAngle = Convert.ToDouble(reg["SteeringAngle"]);

            DopplerSampleVolumePosition = new PointF((float)Convert.ToDouble(reg["DopplerSampleVolumeXPosition"]),
                                                     (float)Convert.ToDouble(reg["DopplerSampleVolumeYPosition"]));

            // Stored in the same corner and difference form as the region location, so X1 less
            // than X0 gives a negative width.
            TMLinePosition = new RectangleF((float)Convert.ToDouble(reg["TMLinePositionX0"]),
                                             (float)Convert.ToDouble(reg["TMLinePositionY0"]),
                                             (float)Convert.ToDouble(reg["TMLinePositionX1"])-(float)Convert.ToDouble(reg["TMLinePositionX0"]),
                                             (float)Convert.ToDouble(reg["TMLinePositionY1"])-(float)Convert.ToDouble(reg["TMLinePositionY0"]));

            RegionFlags = Convert.ToInt32(reg["RegionFlags"]);

        }

        /// <summary>
        /// The base returns the point (0,0). Only the three subclasses give real values.
        /// </summary>
        public  virtual PointF CalculateCalibratedPoint(double X, double Y)
        {
            return new PointF();
      
        }
    }

        public class TwoDUSRegion : USRegion, IUSRegion
        {
            public TwoDUSRegion(DataRow reg)
                : base(reg)
            {

            }

            /// <summary>
            /// Measures from the region's top-left corner only; the reference pixel is not used. An
            /// axis in cm is multiplied by 10. For example, Y 150 with region Y 50 and delta 0.02
            /// gives 100 × 0.02 × 10 = 20.
            /// </summary>
            public override PointF CalculateCalibratedPoint(double X, double Y)
            {
                double _X = X - RegionLocation.X;
                double _Y = Y - RegionLocation.Y;

                float deltaY = 1.0f;
                if (PhysicalUnitsDirectionY == PhysicalUnitDirections.cm)
                {
                    deltaY = 10.0f;
                }

                float deltaX = 1.0f;
                if (PhysicalUnitsDirectionX == PhysicalUnitDirections.cm)
                {
                    deltaX = 10.0f;
                }

                return new PointF((float)_X * PhysicalDelta.X * deltaX, (float)_Y * PhysicalDelta.Y * deltaY);
            }

        }


        public class DopplerUSRegion : USRegion, IUSRegion
        {
            public DopplerUSRegion(DataRow reg)
                : base(reg)
            {
                
            }

            /// <summary>
            /// Measures from the reference pixel inside the region, so values can be negative on
            /// either side of it.
            /// </summary>
            public override PointF CalculateCalibratedPoint(double X, double Y)
            {

                double _X = X - RegionLocation.X;
                double _Y = Y - RegionLocation.Y;

                // The offset is taken from the reference pixel. With a reference X of 50 and a
                // region-relative X of 80, _X becomes 30, so points right of the reference come
                // out positive.
                _X = _X - ReferencePixel.X;
                _Y = _Y - ReferencePixel.Y;

                float deltaY = 1.0f;
                if(PhysicalUnitsDirectionY == PhysicalUnitDirections.cm_sec)
                {
                    // The Y scale divides rather than multiplies. For example, a Y offset of -40
                    // with delta 0.5 gives -40 × 0.5 / 100 = -0.2.
                    deltaY = 100.0f;
                }

                float deltaX = 1.0f;
                if (PhysicalUnitsDirectionX == PhysicalUnitDirections.seconds)
                {
                    // A time axis in seconds is multiplied by 1000. For example, an X offset of 30
                    // with delta 0.004 gives 30 × 0.004 × 1000 = 120.
                    deltaX = 1000.0f;
                }

               return new PointF((float)(_X * PhysicalDelta.X * deltaX), (float)(_Y * PhysicalDelta.Y / deltaY));
            }

        }


        public class MModeUSRegion : USRegion, IUSRegion
        {

            public MModeUSRegion(DataRow reg)
                : base(reg)
            {
                
            }

            /// <summary>
            /// Uses only the offset from the region corner and the raw physical delta, with no unit
            /// factor. The result stays in whatever units the row's deltas carry.
            /// </summary>
            public override PointF CalculateCalibratedPoint(double X, double Y)
            {
                 double _X = X - RegionLocation.X;
                double _Y = Y - RegionLocation.Y;

                return new PointF((float)_X * PhysicalDelta.X, (float)_Y * PhysicalDelta.Y);

            }

    }

}
