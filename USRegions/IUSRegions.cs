using System.Collections.Generic;
using System.Data;
using System.Drawing;
using USRegions;

namespace DICOMIZERInterfaces
{
    /// <summary>
    /// Reads the ultrasound regions of a DICOM object into a regions table and builds regions from
    /// its rows.
    /// </summary>
    public interface IUSRegions
    {
        void ReadRegionsToTable(DataTable tbl, dynamic input, int FileID);
        List<IUSRegion> GetRegions(DataTable tbl, int FileID);
    }

    /// <summary>
    /// One calibrated ultrasound region.
    /// </summary>
    public interface IUSRegion
    {
        RegionSpatialFormatEnum RegionSpatialFormatValue { get; }
        PointF CalculateCalibratedPoint(double X, double Y);
    }
}
