// Stand-in for the Dynamsoft.DotNet.TWAIN SDK, a commercial SDK that drives TWAIN scanners and
// webcams. No registry serves it and no device is here, so it works over simulated devices: a
// scanner, a webcam that offers 640x480 among its resolutions and a webcam that does not. A
// capture is a picture generated at the source's resolution. It holds only the members that
// TWAINAcquisition calls. Errors always arrive as exceptions (IfThrowException is kept, not
// modelled). It models no licensing: the product key is taken and nothing is made of it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Dynamsoft.DotNet.TWAIN.Delegate;
using Dynamsoft.DotNet.TWAIN.Enums;
using Dynamsoft.DotNet.TWAIN.WebCamera;

namespace Dynamsoft.DotNet.TWAIN.Enums
{
    /// <summary>Which devices are listed; until it is set, only TWAIN scanners are.</summary>
    public enum EnumSupportedDeviceType
    {
        SDT_ALL = 3
    }
}

namespace Dynamsoft.DotNet.TWAIN.Delegate
{
    public delegate void OnPostTransferHandler();
}

namespace Dynamsoft.DotNet.TWAIN.WebCamera
{
    /// <summary>A webcam resolution; equal when width and height are.</summary>
    public struct CamResolution
    {
        public CamResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Dynamsoft.DotNet.TWAIN
{
    public class DynamicDotNetTwain
    {
        class Source
        {
            public string Name;
            // Null for a scanner.
            public List<CamResolution> Resolutions;
            public CamResolution Resolution;
            public Color Color;
        }

        readonly List<Source> _Devices = new List<Source>
        {
            new Source { Name = "Simulated Scanner", Resolution = new CamResolution(850, 1100), Color = Color.White },
            new Source { Name = "Simulated Webcam HD", Color = Color.SteelBlue, Resolution = new CamResolution(1280, 720),
                Resolutions = new List<CamResolution> { new CamResolution(1280, 720), new CamResolution(640, 480), new CamResolution(320, 240) } },
            new Source { Name = "Simulated Webcam QVGA", Color = Color.DarkOliveGreen, Resolution = new CamResolution(320, 240),
                Resolutions = new List<CamResolution> { new CamResolution(320, 240), new CamResolution(160, 120) } }
        };
        readonly List<Bitmap> _Buffer = new List<Bitmap>();
        Source _Current;
        bool _Open;
        int _Captures;
        Control _VideoContainer;
        PictureBox _Video;
        Rectangle? _VideoWindow;

        public DynamicDotNetTwain(string productKey)
        {
        }

        public event OnPostTransferHandler OnPostTransfer;

        public bool IfThrowException { get; set; }
        public int LogLevel { get; set; }
        public string Name { get; set; }
        public int MaxImagesInBuffer { get; set; }
        public bool IfShowUI { get; set; }
        public bool IfDisableSourceAfterAcquire { get; set; }
        public EnumSupportedDeviceType SupportedDeviceType { get; set; }
        public int CurrentImageIndexInBuffer { get; private set; } = -1;

        List<Source> Listed
        {
            get
            {
                return SupportedDeviceType == EnumSupportedDeviceType.SDT_ALL ? _Devices : _Devices.FindAll(s => s.Resolutions == null);
            }
        }

        public int SourceCount
        {
            get { return Listed.Count; }
        }

        public string CurrentSourceName
        {
            get { return _Current == null ? null : _Current.Name; }
        }

        public string SourceNameItems(int index)
        {
            return Listed[index].Name;
        }

        public void SelectSourceByIndex(int index)
        {
            if (index < 0 || index >= Listed.Count)
                throw new ArgumentOutOfRangeException("index", "There is no source at index " + index);
            if (_Open)
                CloseSource();
            _Current = Listed[index];
        }

        Source Camera
        {
            get
            {
                if (_Current == null || _Current.Resolutions == null)
                    throw new InvalidOperationException("The current source is not a webcam");
                return _Current;
            }
        }

        public List<CamResolution> ResolutionForCamList
        {
            get { return new List<CamResolution>(Camera.Resolutions); }
        }

        public CamResolution ResolutionForCam
        {
            get { return Camera.Resolution; }
            set { Camera.Resolution = value; }
        }

        public void OpenSource()
        {
            if (_Current == null)
                throw new InvalidOperationException("No source is selected");
            _Open = true;
            ShowVideo();
        }

        public void CloseSource()
        {
            if (!_Open)
                throw new InvalidOperationException("No source is open");
            _Open = false;
            ShowVideo();
        }

        /// <summary>Captures one picture into the buffer, then raises OnPostTransfer.</summary>
        public void AcquireImage()
        {
            if (!_Open)
                throw new InvalidOperationException("The source is not open");
            if (_Buffer.Count > 0 && _Buffer.Count >= MaxImagesInBuffer)
            {
                _Buffer[0].Dispose();
                _Buffer.RemoveAt(0);
            }
            _Buffer.Add(Capture());
            CurrentImageIndexInBuffer = _Buffer.Count - 1;
            if (OnPostTransfer != null)
                OnPostTransfer();
        }

        Bitmap Capture()
        {
            _Captures++;
            Bitmap picture = new Bitmap(_Current.Resolution.Width, _Current.Resolution.Height);
            using (Graphics g = Graphics.FromImage(picture))
            {
                g.Clear(_Current.Color);
                int size = Math.Min(picture.Width, picture.Height) / 2;
                g.FillEllipse(Brushes.Orange, (_Captures * size / 4) % (picture.Width - size), size / 2, size, size);
            }
            return picture;
        }

        public void RemoveImage(int index)
        {
            if (index < 0 || index >= _Buffer.Count)
                throw new ArgumentOutOfRangeException("index", "There is no image at index " + index);
            _Buffer[index].Dispose();
            _Buffer.RemoveAt(index);
            CurrentImageIndexInBuffer = _Buffer.Count - 1;
        }

        public void RemoveAllImages()
        {
            _Buffer.ForEach(b => b.Dispose());
            _Buffer.Clear();
            CurrentImageIndexInBuffer = -1;
        }

        public void SaveAsJPEG(string path, int index)
        {
            if (index < 0 || index >= _Buffer.Count)
                throw new ArgumentOutOfRangeException("index", "There is no image at index " + index);
            _Buffer[index].Save(path, ImageFormat.Jpeg);
        }

        /// <summary>The open webcam's picture is shown in this control; null detaches it.</summary>
        public void SetVideoContainer(Control container)
        {
            _VideoContainer = container;
            ShowVideo();
        }

        public void ResizeVideoWindow(int left, int top, int width, int height)
        {
            _VideoWindow = new Rectangle(left, top, width, height);
            if (_Video != null)
                _Video.Bounds = _VideoWindow.Value;
        }

        void ShowVideo()
        {
            if (_Video != null)
            {
                _Video.Parent = null;
                _Video.Image.Dispose();
                _Video.Dispose();
                _Video = null;
            }
            if (_Open && _VideoContainer != null && _Current.Resolutions != null)
            {
                _Video = new PictureBox { Image = Capture(), SizeMode = PictureBoxSizeMode.StretchImage };
                _Video.Bounds = _VideoWindow ?? _VideoContainer.ClientRectangle;
                _VideoContainer.Controls.Add(_Video);
            }
        }
    }
}
