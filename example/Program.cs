// Does the host's part for the plug-ins, one command each:
//   regions <file.dcm> <x> <y>   reads the file's ultrasound regions and calibrates the pixel (x, y)
//   acquire <source> <count> <folder>   acquires count images from that source into folder
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DICOMIZERInterfaces;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Returns 0 on success and 2 for unknown arguments. A malformed number makes int.Parse or
        /// double.Parse throw FormatException, which nothing catches, and double.Parse follows the
        /// current culture's decimal separator.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "regions")
                return Regions(args[1], double.Parse(args[2]), double.Parse(args[3]));
            if (args.Length == 4 && args[0] == "acquire")
                return Acquire(int.Parse(args[1]), int.Parse(args[2]), args[3]);
            Console.Error.WriteLine("usage: Example.exe regions <file.dcm> <x> <y>\n       Example.exe acquire <source> <count> <folder>");
            return 2;
        }

        static int Regions(string file, double x, double y)
        {
            DataTable tbl = new DataTable("Regions");
            // The table gets its columns from Regions.xsd in the executable's folder, loaded
            // before any rows are read into it.
            tbl.ReadXmlSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Regions.xsd"));
            rzdcxLib.DCXOBJ dcx = new rzdcxLib.DCXOBJ();
            dcx.openFile(file);

            IUSRegions regions = new USRegions.USRegions();
            // GetRegions builds the regions from the rows that ReadRegionsToTable put into the
            // table, and both calls are given the same 1.
            regions.ReadRegionsToTable(tbl, dcx, 1);
            List<IUSRegion> list = regions.GetRegions(tbl, 1);
            Console.WriteLine("{0} regions", list.Count);
            foreach (IUSRegion r in list)
            {
                // The same pixel (x, y) is calibrated by every region, so each output line shows
                // one region's reading of that one point.
                System.Drawing.PointF p = r.CalculateCalibratedPoint(x, y);
                Console.WriteLine("{0}: ({1}, {2})", r.RegionSpatialFormatValue, p.X, p.Y);
            }
            return 0;
        }
    
        static int Acquire(int source, int count, string folder)
        {
            Form window = new Form { Text = "Acquisition", Width = 700, Height = 560 };
            // The panel fills the form and becomes the plug-in's VideoStreamOutput, the control
            // that the camera picture is placed in.
            Panel video = new Panel { Dock = DockStyle.Fill };
            window.Controls.Add(video);
            window.Show();

            IAcquisition acquisition = new TWAINAcquisition.TWAINImagesAcquisition();
            // The handlers are set before StartAcquisitionProcess so that the start event it
            // reports, as the tests' log shows, is printed.
            acquisition.OnAcquisitionProcessStartHandler = (found, message) => Console.WriteLine("start: sources found {0} {1}", found, message);
            acquisition.OnFileAcquisitionStartHandler = () => Console.WriteLine("file acquisition started");
            acquisition.OnFileAcquisitionEndHandler = path => Console.WriteLine("acquired {0}", path);
            acquisition.OnFileAcquisitionErrorHandler = message => Console.WriteLine("error: {0}", message);
            acquisition.OutputFolder = folder;
            acquisition.VideoStreamOutput = video;

            acquisition.StartAcquisitionProcess();
            // The counter is a short because GetSourceName takes an Int16.
            for (short i = 0; i < acquisition.SourcesCount; i++)
                Console.WriteLine("source {0}: {1}", i, acquisition.GetSourceName(i));
            string error;
            // A failed selection is only printed and acquisition goes on. AcquireFile then reports
            // its own failure through the error handler.
            if (!acquisition.SetImageSource(source, out error))
                Console.WriteLine("source not set: {0}", error);
            Console.WriteLine("selected {0}, camera {1}, resolution {2}x{3}", acquisition.SourceName, acquisition.IsCamera,
                acquisition.CameraResolutionX, acquisition.CameraResolutionY);
            // Handles pending window messages so that the form and the video are painted before
            // the loop of captures.
            Application.DoEvents();
            for (int i = 0; i < count; i++)
                acquisition.AcquireFile();
            acquisition.EndAcquisitionProcess();
            window.Close();
            // Returns 0 even when captures failed, since failures reach only the error handler.
            return 0;
        }
    }
}
