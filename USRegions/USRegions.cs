/*
 * Copies region sequence items from an rzdcxLib DICOM object into DataTable rows keyed by FileID,
 * and turns those rows back into IUSRegion objects. ReadRegionsToTable walks the object's
 * top-level elements and passes each matching sequence element to LoadFromRegionIterator, which
 * adds one row per sequence item. GetRegions then selects the rows for one FileID and builds a
 * region from each through USRegionFactory. The table is the shared state: it must already hold
 * the named columns before reading, and rows must be read in before GetRegions can return anything
 * for that id.
 */
using System;
using System.Collections.Generic;
using DICOMIZERInterfaces;
using System.Data;

namespace USRegions
{
	public class USRegions : IUSRegions
	{
		public List<IUSRegion> GetRegions(DataTable tbl, int FileID)
		{
			List<IUSRegion> lst = new List<IUSRegion>();

			// The filter is a DataTable expression string, so only rows whose FileID column equals
			// this number match. An unmatched id yields an empty list, not null.
			DataRow[] rws = tbl.Select("FileID=" + FileID.ToString());
			if (rws != null && rws.Length > 0)
			{
				IUSRegion r = null;
				foreach (DataRow rw in rws)
				{
					r = USRegionFactory.CreateUSRegion(rw);
					// The factory may return null for a row, and such rows are skipped. The list
					// can therefore be shorter than the number of matching rows.
					if (r != null)
						lst.Add(r);
				}

			}
			return lst;
		}

		public void ReadRegionsToTable(DataTable tbl, dynamic input, int FileID)
		{
			// Input must be a DCXOBJ. The as cast gives null for anything else, and the iterator
			// call on the next line then throws.
			rzdcxLib.DCXOBJ dcx = input as rzdcxLib.DCXOBJ;
			var itDcx = dcx.iterator();
			rzdcxLib.DCXELM el = null;
			while (!itDcx.AtEnd())
			{
				// A failure on one element is swallowed, and because Next sits outside the try,
				// the walk still moves on. A sequence that throws part way through keeps the rows
				// it had already added.
				try
				{
					el = itDcx.Get();
					// Only elements with this exact tag are read as the region sequence; every
					// other element is passed over.
					if (el.Tag == 0x186011)
					{
						LoadFromRegionIterator(el, tbl, FileID);
					}
				}
				catch (Exception)
				{
				}
				itDcx.Next();
			}
			if (itDcx != null)
				System.Runtime.InteropServices.Marshal.ReleaseComObject(itDcx);
		}


		//-----------------------------
		private void LoadFromRegionIterator(rzdcxLib.DCXELM elReg, DataTable tblRegions, int FileID)
		{
			//check that the element has a value that looks like a sequence
			rzdcxLib.DCXOBJIterator itRegions = (elReg.Value as rzdcxLib.DCXOBJIterator);
			// Returns without adding rows when the element's value is not a nested object
			// iterator, that is, when the element is not a sequence.
			if (itRegions == null)
				return;

			//get each Region
			rzdcxLib.DCXOBJ regionItem = null;
			while (!itRegions.AtEnd())
			{
				// The previous item object is released before the next one takes its place.
				if (regionItem != null)
					System.Runtime.InteropServices.Marshal.ReleaseComObject(regionItem);
				regionItem = itRegions.Get();
				// Each sequence item gets one row. FileID is set before any other column so that
				// GetRegions can find the row again.
				DataRow rw = tblRegions.NewRow();

				rw["FileID"] = FileID;
				rzdcxLib.DCXELMIterator itEl;
				itEl = regionItem.iterator();
				rzdcxLib.DCXELM el = null;
				if (itEl != null)
				{
					while (!itEl.AtEnd())
					{
						//get all the elements in the seq, ignore errors...
						try
						{
							el = itEl.Get();
							// Each recognised tag fills the column of the same name, as a double,
							// or as an int for spatial format, data type and flags. A missing
							// column or a value Convert cannot handle throws and is caught below.
							// Only that column is left unset, and the rest of the item is still
							// read.
							switch ((rzdcxLib.DICOM_TAGS_ENUM)el.Tag)
							{
								case rzdcxLib.DICOM_TAGS_ENUM.RegionLocationMinX0:
									rw["RegionLocationMinX0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionLocationMinY0:
									rw["RegionLocationMinY0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionLocationMaxX1:
									rw["RegionLocationMaxX1"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionLocationMaxY1:
									rw["RegionLocationMaxY1"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.PhysicalUnitsXDirection:
									rw["PhysicalUnitsXDirection"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.PhysicalUnitsYDirection:
									rw["PhysicalUnitsYDirection"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.PhysicalDeltaX:
									rw["PhysicalDeltaX"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.PhysicalDeltaY:
									rw["PhysicalDeltaY"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.ReferencePixelX0:
									rw["ReferencePixelX0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.ReferencePixelY0:
									rw["ReferencePixelY0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.ReferencePixelPhysicalValueX:
									rw["ReferencePixelPhysicalValueX"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.ReferencePixelPhysicalValueY:
									rw["ReferencePixelPhysicalValueY"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionSpatialFormat:
									rw["RegionSpatialFormat"] = Convert.ToInt32(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionDataType:
									rw["RegionDataType"] = Convert.ToInt32(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.TransducerFrequency:
									rw["TransducerFrequency"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.PulseRepetitionFrequency:
									rw["PulseRepetitionFrequency"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.DopplerCorrectionAngle:
									rw["DopplerCorrectionAngle"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.SteeringAngle:
									rw["SteeringAngle"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.DopplerSampleVolumeXPosition:
									rw["DopplerSampleVolumeXPosition"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.DopplerSampleVolumeYPosition:
									rw["DopplerSampleVolumeYPosition"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.TMLinePositionX0:
									rw["TMLinePositionX0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.TMLinePositionY0:
									rw["TMLinePositionY0"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.TMLinePositionX1:
									rw["TMLinePositionX1"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.TMLinePositionY1:
									rw["TMLinePositionY1"] = Convert.ToDouble(el.Value);
									break;
								case rzdcxLib.DICOM_TAGS_ENUM.RegionFlags:
									rw["RegionFlags"] = Convert.ToInt32(el.Value);
									break;
								// These tags, including the numeric ones, are listed but not
								// stored. They end at the same break as default.
								case rzdcxLib.DICOM_TAGS_ENUM.TransducerType:
								case rzdcxLib.DICOM_TAGS_ENUM.RETIRED_DopplerSampleVolumeYPosition:
								case rzdcxLib.DICOM_TAGS_ENUM.RETIRED_TMLinePositionX0:
								case rzdcxLib.DICOM_TAGS_ENUM.RETIRED_TMLinePositionY0:
								case rzdcxLib.DICOM_TAGS_ENUM.RETIRED_TMLinePositionX1:
								case rzdcxLib.DICOM_TAGS_ENUM.RETIRED_TMLinePositionY1:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597459:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597461:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597463:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597465:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597467:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597469:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597471:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597473:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597475:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597477:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597479:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597481:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597483:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597485:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597487:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597491:
								case (rzdcxLib.DICOM_TAGS_ENUM)1597493:
									break;
								default:
									break;
							}
						}
						catch (Exception)
						{
						}
						itEl.Next();
					}
					System.Runtime.InteropServices.Marshal.ReleaseComObject(itEl);
					// The row is added only after all of the item's elements are read, and only
					// when the item gave an element iterator. An item without one adds no row.
					tblRegions.Rows.Add(rw);
				}
				itRegions.Next();
			}
			// The last item object is released here.
			if (regionItem != null)
				System.Runtime.InteropServices.Marshal.ReleaseComObject(regionItem);
			// The sequence iterator is released only after its last item has been processed.
			System.Runtime.InteropServices.Marshal.ReleaseComObject(itRegions);
		}




	}
}
