/*
 * Tests for ultrasound calibration regions: reading a DICOM file's regions into a DataTable,
 * building region objects from the rows by spatial format, and turning pixel coordinates into
 * physical values. Each test fills the shared table, either from the sample file through ReadFile
 * or by hand through AddRow. It then reads the rows back through GetRegions or USRegionFactory.
 * xUnit builds a new instance per test, so every test starts from an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using DICOMIZERInterfaces;
using USRegions;
using Xunit;

namespace Tests
{
    public class USRegionsTests
    {
        /// <summary>
        /// Has no columns until the constructor loads Regions.xsd, so ReadRegionsToTable and AddRow
        /// need that schema first.
        /// </summary>
        readonly DataTable tbl = new DataTable("Regions");
        readonly IUSRegions regions = new USRegions.USRegions();

        public USRegionsTests()
        {
            tbl.ReadXmlSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Regions.xsd"));
        }

        // The file holds a 2D, a Doppler and an M-mode region, in that order.
        void ReadFile(int FileID)
        {
            rzdcxLib.DCXOBJ dcx = new rzdcxLib.DCXOBJ();
            // Each call appends the file's three rows, tagged with FileID, without clearing what
            // is already in the table.
            dcx.openFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "regions.dcm"));
            regions.ReadRegionsToTable(tbl, dcx, FileID);
        }

        /// <summary>
        /// Compares to three decimal places, so floating-point rounding in the unit conversions
        /// does not fail the test.
        /// </summary>
        static void AssertPoint(double x, double y, PointF p)
        {
            Assert.Equal(x, p.X, 3);
            Assert.Equal(y, p.Y, 3);
        }

        [Fact]
        public void ReadRegionsToTablePutsEachRegionOfTheFileInARow()
        {
            // Passes 7 to show that the FileID column comes from the argument, not from the file.
            ReadFile(7);

            Assert.Equal(3, tbl.Rows.Count);
            // Rows keep the file's order, so index 0 is the 2D region and index 1 the Doppler
            // region.
            DataRow twoD = tbl.Rows[0], doppler = tbl.Rows[1];
            Assert.Equal(7, twoD["FileID"]);
            Assert.Equal(1, twoD["RegionSpatialFormat"]);
            Assert.Equal(410.0, twoD["RegionLocationMaxX1"]);
            Assert.Equal(0.02, twoD["PhysicalDeltaY"]);
            Assert.Equal(3500.0, twoD["TransducerFrequency"]);
            Assert.Equal(3, doppler["RegionSpatialFormat"]);
            Assert.Equal(100.0, doppler["ReferencePixelY0"]);
            Assert.Equal(7.0, doppler["PhysicalUnitsYDirection"]);
            Assert.Equal(60.0, doppler["DopplerCorrectionAngle"]);
        }

        [Fact]
        public void GetRegionsBuildsTheFilesRegionsBySpatialFormat()
        {
            ReadFile(1);
            // Two reads give six rows, so the count of three below shows that GetRegions keeps
            // only rows with FileID 2.
            ReadFile(2);

            List<IUSRegion> list = regions.GetRegions(tbl, 2);

            Assert.Equal(3, list.Count);
            Assert.IsType<TwoDUSRegion>(list[0]);
            Assert.IsType<DopplerUSRegion>(list[1]);
            // The M-mode region has none of the optional attributes.
            Assert.IsType<MModeUSRegion>(list[2]);
        }

        [Fact]
        public void CalculateCalibratedPointGivesEachRegionsPhysicalValues()
        {
            ReadFile(1);
            List<IUSRegion> list = regions.GetRegions(tbl, 1);

            // 2D in mm from the region's corner (10, 20) with deltas of 0.01 and 0.02 cm.
            AssertPoint(10, 10, list[0].CalculateCalibratedPoint(110, 70));
            // Doppler in ms and m/s from the reference pixel (50, 100) of the region at (0, 450).
            AssertPoint(60, 0.1, list[1].CalculateCalibratedPoint(80, 570));
            // The reference pixel sits at (50, 550) in the image. The point above is 30 and 20
            // pixels away from it, and this one maps to zero.
            AssertPoint(0, 0, list[1].CalculateCalibratedPoint(50, 550));
            // M-mode in the row's own units (s and cm) from the region's corner (420, 20).
            AssertPoint(0.5, 2.5, list[2].CalculateCalibratedPoint(520, 70));
        }

        /// <summary>
        /// Sets the same unit on both axes and fixed deltas of 0.5 and 0.25. Region location
        /// columns are left unset.
        /// </summary>
        DataRow AddRow(RegionSpatialFormatEnum format, PhysicalUnitDirections units)
        {
            DataRow rw = tbl.NewRow();
            rw["FileID"] = 1;
            rw["RegionSpatialFormat"] = (int)format;
            rw["PhysicalUnitsXDirection"] = (int)units;
            rw["PhysicalUnitsYDirection"] = (int)units;
            rw["PhysicalDeltaX"] = 0.5;
            rw["PhysicalDeltaY"] = 0.25;
            tbl.Rows.Add(rw);
            return rw;
        }

        [Fact]
        public void FormatsOtherThanTwoDSpectralAndMModeGiveNoRegion()
        {
            AddRow(RegionSpatialFormatEnum.WaveForm, PhysicalUnitDirections.cm);
            AddRow(RegionSpatialFormatEnum.None, PhysicalUnitDirections.cm);

            // Rows in any other format are dropped, so the list is empty instead of the call
            // failing.
            Assert.Empty(regions.GetRegions(tbl, 1));
        }

        [Fact]
        public void OnlyTheUnitsARegionConvertsAreScaled()
        {
            // 2D scales cm only, Doppler seconds and cm/s only.
            AssertPoint(4, 2, USRegionFactory.CreateUSRegion(AddRow(RegionSpatialFormatEnum.TwoD, PhysicalUnitDirections.seconds)).CalculateCalibratedPoint(8, 8));
            // Both cases expect 8 × 0.5 = 4 and 8 × 0.25 = 2, the raw deltas, because neither
            // region converts the unit it is given.
            AssertPoint(4, 2, USRegionFactory.CreateUSRegion(AddRow(RegionSpatialFormatEnum.Spectral, PhysicalUnitDirections.cm)).CalculateCalibratedPoint(8, 8));
        }
    }
}
