/*
 * Declares the contract between a host and an image acquisition plug-in: the host assigns callback
 * delegates and write-only settings, reads facts about the selected source, and drives acquisition
 * through the methods.
 */
using System;

namespace DICOMIZERInterfaces
{
    /// <summary>
    /// The handler properties below hold these delegates, and the plug-in calls back through them.
    /// </summary>
    public delegate void OnAcquisitionProcessStart(bool SourcesFound, string Message);
    public delegate void OnAcquisitionProcessEnd();
    public delegate void OnFileAcquisitionEnd(string FilePath);
    public delegate void OnFileAcquisitionError(string ErrorMessage);
    public delegate void OnFileAcquisitionStart();

    /// <summary>
    /// An image acquisition plug-in: the host sets its handlers and folders, selects a source and
    /// acquires files from it.
    /// </summary>
    public interface IAcquisition
    {
        OnAcquisitionProcessStart OnAcquisitionProcessStartHandler { get; set; }
        OnAcquisitionProcessEnd OnAcquisitionProcessEndHandler { get; set; }
        OnFileAcquisitionEnd OnFileAcquisitionEndHandler { get; set; }
        OnFileAcquisitionError OnFileAcquisitionErrorHandler { get; set; }
        OnFileAcquisitionStart OnFileAcquisitionStartHandler { get; set; }
        int CameraResolutionX { get; }
        int CameraResolutionY { get; }
        bool IsCamera { get; }
        string SourceName { get; }
        int SourcesCount { get; }
        /// <summary>
        /// These five settings have setters only, so the host cannot read back what it assigned.
        /// </summary>
        string OutputFolder { set; }
        object VideoStreamOutput { set; }
        Object InputPatientInfo { set; }
        string InputFolder { set; }
        string PathToExternalExecutable { set; }

        /// <summary>
        /// A failure comes back as false with ErrorMessage set, as the tests' rejected index shows,
        /// instead of as an exception.
        /// </summary>
        bool SetImageSource(int SourceIndex, out string ErrorMessage);
        void ResizeVideoWindow(int left, int top, int width, int height);
        void RemoveImage();
        void RemoveAllImages();
        /// <summary>
        /// The index here is an Int16, while SetImageSource takes an int.
        /// </summary>
        string GetSourceName(Int16 SourceIndex);
        void StartAcquisitionProcess();
        void EndAcquisitionProcess();
        void AcquireFile();
    }
}
