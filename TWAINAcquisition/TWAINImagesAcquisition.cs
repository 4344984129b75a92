/*
 * Drives a TWAIN device, either a document scanner or a camera, through the IAcquisition contract
 * and saves each transferred image as a numbered JPEG in the output folder. The constructor
 * creates the device wrapper and hooks its post-transfer event. SetImageSource must run before
 * AcquireFile, because it decides whether the selected source is a camera and, for a camera, opens
 * it with a live video preview. AcquireFile only triggers a transfer; the saved file path is
 * reported later from the post-transfer callback. Callers learn about start, file end, errors and
 * process end only through the handler properties.
 */
using DICOMIZERInterfaces;
using Dynamsoft.DotNet.TWAIN;
using Dynamsoft.DotNet.TWAIN.Enums;
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using Dynamsoft.DotNet.TWAIN.Delegate;
using Dynamsoft.DotNet.TWAIN.WebCamera;

namespace TWAINAcquisition
{
    /// <summary>
    /// Implements the acquisition contract on top of a single DynamicDotNetTwain instance.
    /// </summary>
    public class TWAINImagesAcquisition : IAcquisition
    {

        #region Private_Fields
        /// <summary>
        /// Source index remembered by SetImageSource and used by SetCurrentImageSource to select
        /// the device.
        /// </summary>
        int _SourceIndex;
        private OnAcquisitionProcessStart _OnAcquisitionProcessStartHandler;
        private OnFileAcquisitionEnd _OnFileAcquisitionEndHandler;
        private OnFileAcquisitionError _OnFileAcquisitionErrorHandler;
        private OnFileAcquisitionStart _OnFileAcquisitionStartHandler;
        Dynamsoft.DotNet.TWAIN.DynamicDotNetTwain dynamicDotNetTwain;
        /// <summary>
        /// Set by SetCurrentImageSource: true when the selected source can list camera resolutions.
        /// It routes AcquireFile to the camera or the scanner path.
        /// </summary>
        bool _IsCamera;
        /// <summary>
        /// Incremented before each save, so the first file is IMAGE_1.jpg. Nothing shown resets it,
        /// so numbering continues across acquisitions on one instance.
        /// </summary>
        int _TakenImagesCounter;
        string _ImagesPath;
        #endregion //Private_fields


        #region Interface_properties

        public OnAcquisitionProcessStart OnAcquisitionProcessStartHandler
        {
            get
            {
                return _OnAcquisitionProcessStartHandler;
            }
            set
            {
                _OnAcquisitionProcessStartHandler = value;
            }
        }

        public OnAcquisitionProcessEnd OnAcquisitionProcessEndHandler { get; set; }

        public OnFileAcquisitionEnd OnFileAcquisitionEndHandler
        {
            get
            {
                return _OnFileAcquisitionEndHandler;
            }
            set
            {
                _OnFileAcquisitionEndHandler = value;
            }
        }

        public OnFileAcquisitionError OnFileAcquisitionErrorHandler
        {
            get
            {
                return _OnFileAcquisitionErrorHandler;
            }
            set
            {
                _OnFileAcquisitionErrorHandler = value;
            }
        }

        public OnFileAcquisitionStart OnFileAcquisitionStartHandler
        {
            get
            {
                return _OnFileAcquisitionStartHandler;
            }
            set
            {
                _OnFileAcquisitionStartHandler = value;
            }
        }

        /// <summary>
        /// Stays 640 by default until a camera source is selected that does not list 640x480.
        /// </summary>
        public int CameraResolutionX
        {
            get
            {
                return CameraResX;
            }
        }
        public int CameraResolutionY
        {
            get
            {
                return CameraResY;
            }
        }

        public bool IsCamera
        {
            get
            {
                return _IsCamera;
            }
        }

        /// <summary>
        /// Returns "Unknown" when no source is selected yet.
        /// </summary>
        public string SourceName
        {
            get
            {
                if ((dynamicDotNetTwain != null) && (dynamicDotNetTwain.CurrentSourceName != null))
                    return dynamicDotNetTwain.CurrentSourceName;
                else
                    return "Unknown";
            }
        }

        public int SourcesCount
        {
            get
            {
                return dynamicDotNetTwain.SourceCount;
            }
        }

        public string OutputFolder
        {
            set
            {
                _ImagesPath = value;
            }
        }
        /// <summary>
        /// A value that is not a Control becomes null, and the live video container step is then
        /// skipped.
        /// </summary>
        public object VideoStreamOutput
        {
            set
            {
                _VideoOutputControl = value as Control;
            }
        }
        /// <summary>
        /// Accepted for the interface but ignored, as are the next two setters.
        /// </summary>
        public Object InputPatientInfo
        {
            set
            {
            }
        }
        public string InputFolder
        {
            set
            {
            }
        }
        public string PathToExternalExecutable
        {
            set
            {
            }
        }
        #endregion

        int CameraResX = 640;
        int CameraResY = 480;
        private Control _VideoOutputControl;


        public TWAINImagesAcquisition()
        {
            CreateDynamicDotNetTwain();
        }

        #region Interface_methods
        /// <summary>
        /// Returns false and fills ErrorMessage when selection or camera setup fails; see
        /// SetCurrentImageSource.
        /// </summary>
        public bool SetImageSource(int SourceIndex, out string ErrorMessage)
        {
            _SourceIndex = SourceIndex;
            return SetCurrentImageSource(out ErrorMessage);
        }

        public void ResizeVideoWindow(int left, int top, int width, int height)
        {
            dynamicDotNetTwain.ResizeVideoWindow(left, top, width, height);
        }

        /// <summary>
        /// Removes only the image at the wrapper's current buffer index.
        /// </summary>
        public void RemoveImage()
        {
            dynamicDotNetTwain.RemoveImage(dynamicDotNetTwain.CurrentImageIndexInBuffer);
        }

        public void RemoveAllImages()
        {
            dynamicDotNetTwain.RemoveAllImages();
        }

        public string GetSourceName(Int16 SourceIndex)
        {
            return dynamicDotNetTwain.SourceNameItems(SourceIndex);
        }

        /// <summary>
        /// Reports true to the start handler only when at least one device of any supported type is
        /// found.
        /// </summary>
        public void StartAcquisitionProcess()
        {
            dynamicDotNetTwain.SupportedDeviceType = EnumSupportedDeviceType.SDT_ALL;
            if (_OnAcquisitionProcessStartHandler != null)
                _OnAcquisitionProcessStartHandler(dynamicDotNetTwain.SourceCount > 0, "");
        }

        /// <summary>
        /// Close failures are swallowed so the end handler is still raised.
        /// </summary>
        public void EndAcquisitionProcess()
        {
            try
            {
                dynamicDotNetTwain.CloseSource();
            }
            catch (Exception)
            {
                //don't take any actions if exception is thrown
            }
            if (OnAcquisitionProcessEndHandler != null)
                OnAcquisitionProcessEndHandler();
        }

        /// <summary>
        /// A successful call does not report a file here; OnTakeImageEnded does that when the
        /// transfer event fires. Exceptions during the trigger go to the error handler instead of
        /// the caller.
        /// </summary>
        public void AcquireFile()
        {
            if (_OnFileAcquisitionStartHandler != null)
                _OnFileAcquisitionStartHandler();
            try
            {
                if (_IsCamera)
                    TakeImageFromCamera();
                else
                    TakeImageFromScanner();
            }
            catch (Exception e)
            {
                if (_OnFileAcquisitionErrorHandler != null)
                    _OnFileAcquisitionErrorHandler(e.Message);
            }
        }

        #endregion Interface_methods


        #region Private_Methods

        /// <summary>
        /// Holds at most 10 images in the buffer. The last IfThrowException assignment leaves it
        /// true, which the try/catch blocks in this class rely on.
        /// </summary>
        private void CreateDynamicDotNetTwain()
        {
            dynamicDotNetTwain = new DynamicDotNetTwain("YOUR_PRODUCT_KEY");
            dynamicDotNetTwain.IfThrowException = false;
            dynamicDotNetTwain.LogLevel = 0;
            dynamicDotNetTwain.Name = "dynamicDotNetTwain";
            dynamicDotNetTwain.MaxImagesInBuffer = 10;
            dynamicDotNetTwain.IfShowUI = true;
            dynamicDotNetTwain.IfThrowException = true;
            // Every completed transfer ends up in OnTakeImageEnded, for both camera and scanner
            // sources.
            dynamicDotNetTwain.OnPostTransfer += new OnPostTransferHandler(OnTakeImageEnded);
            
        }
        /// <summary>
        /// Saves the current buffer image, for example as &lt;OutputFolder&gt;/IMAGE_3.jpg on the
        /// third transfer. It then passes that path to the file-end handler; a save failure goes to
        /// the error handler instead.
        /// </summary>
        private void OnTakeImageEnded()
        {
            _TakenImagesCounter++;
            string Filepath = Path.Combine(_ImagesPath, "IMAGE_" + _TakenImagesCounter.ToString() + ".jpg");
            try
            {
                dynamicDotNetTwain.SaveAsJPEG(Filepath, dynamicDotNetTwain.CurrentImageIndexInBuffer);
                if (_OnFileAcquisitionEndHandler != null)
                    _OnFileAcquisitionEndHandler(Filepath);
            }
            catch (System.Exception e)
            {
                if (_OnFileAcquisitionErrorHandler != null)
                    _OnFileAcquisitionErrorHandler(e.Message);
            }
        }

        private void TakeImageFromCamera()
        {
            dynamicDotNetTwain.AcquireImage();
        }

        /// <summary>
        /// The source is opened for each scan and set to be disabled after the acquisition.
        /// </summary>
        private void TakeImageFromScanner()
        {

            dynamicDotNetTwain.OpenSource();
            dynamicDotNetTwain.IfDisableSourceAfterAcquire = true;
            dynamicDotNetTwain.AcquireImage();
        }

        /// <summary>
        /// Returns true with an empty message on success. Any failure returns false with the
        /// exception text, or a fixed message when only the video preview fails.
        /// </summary>
        private bool SetCurrentImageSource(out string ErrMess)
        {
            ErrMess = "";
            bool Retval = true;
            try
            {
                // Before another source is selected, the video container is detached from the
                // previously selected camera.
                if ((dynamicDotNetTwain.CurrentSourceName != null) && (_IsCamera == true))
                {
                    dynamicDotNetTwain.SetVideoContainer(null);
                }
                dynamicDotNetTwain.SelectSourceByIndex(_SourceIndex);

                List<CamResolution> resolutions = null;
                // Camera detection is by probing: reading the camera resolution list throws for
                // non-camera sources, which marks them as scanners.
                try
                {
                    resolutions = dynamicDotNetTwain.ResolutionForCamList;
                    _IsCamera = true;
                }
                catch (System.Exception)
                {
                    _IsCamera = false;
                }

                // The device UI is turned on only for cameras; scanners acquire without it.
                dynamicDotNetTwain.IfShowUI = _IsCamera;

                // For a camera, 640x480 is chosen when listed; otherwise the device's current
                // resolution is kept and copied into CameraResX and CameraResY.
                if (_IsCamera)
                {
                    if (resolutions.Contains(new CamResolution(640, 480)))
                    {
                        CameraResX = 640;
                        CameraResY = 480;
                        dynamicDotNetTwain.ResolutionForCam = new CamResolution(CameraResX, CameraResY);
                    }
                    else
                    {
                        CameraResX = dynamicDotNetTwain.ResolutionForCam.Width;
                        CameraResY = dynamicDotNetTwain.ResolutionForCam.Height;
                    }

                    // A failure to attach the preview control is reported but does not stop the
                    // source from being opened below.
                    if (_VideoOutputControl != null)
                    {
                        try
                        {
                            dynamicDotNetTwain.SetVideoContainer(_VideoOutputControl);
                        }
                        catch (Exception)
                        {
                            Retval = false;
                            ErrMess = "Video can not be displayed in real-time mode";
                        }
                    }
                    dynamicDotNetTwain.OpenSource(); //needed to show video in control
                }
            }
            catch (Exception e)
            {
                Retval = false;
                ErrMess = e.Message;
            }
            return Retval;
        }

        #endregion //Private_Methods

    }
}
