// Stand-in for the Milestone XProtect MIP SDK (VideoOS.Platform.Live): a camera's live stream,
// here its image file sent about ten times a second.
using System;
using System.Threading;

namespace VideoOS.Platform.Live
{
    [Flags]
    public enum StatusFlags
    {
        None = 0,
        VideoLost = 1
    }

    public class LiveSourceBitmapContent : PlaneImage
    {
        internal LiveSourceBitmapContent(Item camera) : base(camera)
        {
        }
    }

    public class LiveContentEventArgs : EventArgs
    {
        internal LiveContentEventArgs(LiveSourceBitmapContent content)
        {
            LiveContent = content;
        }

        public object LiveContent { get; }
    }

    public class LiveStatusEventArgs : EventArgs
    {
        internal LiveStatusEventArgs(StatusFlags flags)
        {
            CurrentStatusFlags = flags;
        }

        public StatusFlags CurrentStatusFlags { get; }
    }

    public class BitmapLiveSource
    {
        private const int FRAME_INTERVAL = 100;
        private readonly Item _camera;
        private Thread _thread;
        private volatile bool _closed;
        private bool _videoLost;

        /// <summary>
        /// The format argument is ignored and Width and Height are never read, so frames keep the
        /// image file's own size, unlike the MIP SDK, which delivers them at the size and format
        /// asked for.
        /// </summary>
        public BitmapLiveSource(Item camera, BitmapFormat format)
        {
            _camera = camera;
        }

        public event EventHandler LiveContentEvent;
        public event EventHandler LiveStatusEvent;

        public int Width { get; set; }
        public int Height { get; set; }
        public bool LiveModeStart { get; set; }
        public bool SingleFrameQueue { get; set; }

        /// <summary>Frames come at the image's own size, so its aspect ratio is always kept.</summary>
        public void SetKeepAspectRatio(bool keepAspectRatio, bool fillBlack)
        {
        }

        public void Init()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "BitmapLiveSource " + _camera.Name };
            _thread.Start();
        }

        public void Close()
        {
            _closed = true;
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
        }

        private void Run()
        {
            while (!_closed)
            {
                if (LiveModeStart)
                {
                    SendFrame();
                }
                Thread.Sleep(FRAME_INTERVAL);
            }
        }

        private void SendFrame()
        {
            LiveSourceBitmapContent content;
            try
            {
                content = new LiveSourceBitmapContent(_camera);
            }
            catch (CommunicationMIPException)
            {
                _videoLost = true;
                LiveStatusEvent?.Invoke(this, new LiveStatusEventArgs(StatusFlags.VideoLost));
                return;
            }
            if (_videoLost)
            {
                _videoLost = false;
                LiveStatusEvent?.Invoke(this, new LiveStatusEventArgs(StatusFlags.None));
            }
            LiveContentEvent?.Invoke(this, new LiveContentEventArgs(content));
        }
    }
}
