using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TWAINAcquisition;
using Xunit;

namespace Tests
{
    // Sources of the stand-in SDK: 0 a scanner, 1 a webcam offering 640x480, 2 a 320x240 webcam.
    public class TWAINAcquisitionTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps every test's files apart. Dispose deletes it recursively,
        /// together with anything written inside.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Each handler call is appended as one string in call order, so a whole sequence can be
        /// compared at once.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// The panel is never shown; its Controls collection reveals whether the plug-in has
        /// attached a video picture.
        /// </summary>
        readonly Panel video = new Panel { Width = 400, Height = 300 };
        readonly TWAINImagesAcquisition acquisition = new TWAINImagesAcquisition();

        public TWAINAcquisitionTests()
        {
            Directory.CreateDirectory(folder);
            // found prints as True or False, which gives the "start True" entry that every log
            // begins with.
            acquisition.OnAcquisitionProcessStartHandler = (found, message) => log.Add("start " + found);
            acquisition.OnFileAcquisitionStartHandler = () => log.Add("file start");
            acquisition.OnFileAcquisitionEndHandler = path => log.Add("end " + path);
            acquisition.OnFileAcquisitionErrorHandler = message => log.Add("error " + message);
            acquisition.OutputFolder = folder;
            acquisition.VideoStreamOutput = video;
            acquisition.StartAcquisitionProcess();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        void Select(int index)
        {
            string error;
            // The error text becomes the assertion message, so a failed selection shows its
            // reason.
            Assert.True(acquisition.SetImageSource(index, out error), error);
        }

        [Fact]
        public void StartAcquisitionProcessListsSourcesOfEveryDeviceType()
        {
            Assert.Equal(new[] { "start True" }, log);
            Assert.Equal(3, acquisition.SourcesCount);
            Assert.Equal("Simulated Scanner", acquisition.GetSourceName(0));
            Assert.Equal("Simulated Webcam HD", acquisition.GetSourceName(1));
        }

        [Fact]
        public void SetImageSourceTakes640x480AndShowsTheCamerasVideo()
        {
            Select(1);

            Assert.True(acquisition.IsCamera);
            Assert.Equal("Simulated Webcam HD", acquisition.SourceName);
            Assert.Equal(new[] { 640, 480 }, new[] { acquisition.CameraResolutionX, acquisition.CameraResolutionY });
            Assert.Single(video.Controls);
        }

        [Fact]
        public void SetImageSourceReportsTheResolutionOfACameraWithout640x480()
        {
            Select(2);

            // Webcam QVGA offers only 320x240 and 160x120, and the expected value is 320x240, the
            // resolution it already had.
            Assert.Equal(new[] { 320, 240 }, new[] { acquisition.CameraResolutionX, acquisition.CameraResolutionY });
        }

        [Fact]
        public void SetImageSourceTellsAScannerAndDetachesThePreviousCamerasVideo()
        {
            Select(1);
            Select(0);

            Assert.False(acquisition.IsCamera);
            Assert.Equal("Simulated Scanner", acquisition.SourceName);
            // Selecting the scanner removes the earlier webcam's PictureBox, and a scanner gets no
            // picture of its own.
            Assert.Empty(video.Controls);
        }

        [Fact]
        public void SetImageSourceRejectsABadIndex()
        {
            string error;
            Assert.False(acquisition.SetImageSource(5, out error));
            Assert.Contains("no source", error);
        }

        [Theory]
        [InlineData(0, 850, 1100)]
        [InlineData(1, 640, 480)]
        public void AcquireFileSavesEachTransferAsANumberedJpeg(int source, int width, int height)
        {
            Select(source);
            acquisition.AcquireFile();
            acquisition.AcquireFile();

            string second = Path.Combine(folder, "IMAGE_2.jpg");
            // Each call gives one "file start" and one "end" entry, and the file names count from
            // 1.
            Assert.Equal(new[] { "start True", "file start", "end " + Path.Combine(folder, "IMAGE_1.jpg"), "file start", "end " + second }, log);
            using (Image image = Image.FromFile(second))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                Assert.Equal(new Size(width, height), image.Size);
            }
        }

        [Fact]
        public void AcquireFileReportsFailuresToTheErrorHandler()
        {
            // Nothing selected: the capture fails.
            acquisition.AcquireFile();
            // A folder that does not exist: the save fails.
            Select(1);
            acquisition.OutputFolder = Path.Combine(folder, "missing");
            acquisition.AcquireFile();

            // Expected log: start True, file start, error, file start, error. That places the two
            // errors at indexes 2 and 4.
            Assert.Equal(5, log.Count);
            Assert.StartsWith("error ", log[2]);
            Assert.StartsWith("error ", log[4]);
            // Neither failing call leaves a file in the output folder.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void RemoveImageAndRemoveAllImagesEmptyTheBuffer()
        {
            Select(1);
            acquisition.AcquireFile();
            acquisition.RemoveImage();
            Assert.Throws<ArgumentOutOfRangeException>(() => acquisition.RemoveImage());

            acquisition.AcquireFile();
            acquisition.AcquireFile();
            acquisition.RemoveAllImages();
            // RemoveAllImages empties both captures at once, so the next RemoveImage finds nothing
            // and throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => acquisition.RemoveImage());
        }

        [Fact]
        public void ResizeVideoWindowAndEndAcquisitionProcessActOnTheVideo()
        {
            Select(1);
            acquisition.ResizeVideoWindow(10, 20, 160, 120);
            // The video's PictureBox is the panel's only child, and it takes the rectangle exactly
            // as given.
            Assert.Equal(new Rectangle(10, 20, 160, 120), video.Controls[0].Bounds);

            acquisition.EndAcquisitionProcess();
            Assert.Empty(video.Controls);
            // Ending again closes no source and the error is ignored.
            acquisition.EndAcquisitionProcess();
        }
    }
}
