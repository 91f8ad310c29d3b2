// Stand-in for the Milestone XProtect MIP SDK (VideoOS.Platform.Data): a camera's recording, here one
// frame a second of its image file, from the file's last-write time to now.
using System;
using System.IO;

namespace VideoOS.Platform.Data
{
    public class BitmapData : PlaneImage
    {
        internal BitmapData(Item camera, DateTime time, DateTime begin) : base(camera)
        {
            DateTime = time;
            PreviousDateTime = time.AddSeconds(-1);
            NextDateTime = time.AddSeconds(1);
            IsPreviousAvailable = time > begin;
        }

        public DateTime DateTime { get; }
        public DateTime PreviousDateTime { get; set; }
        public DateTime NextDateTime { get; }
        public bool IsPreviousAvailable { get; }
    }

    public class BitmapVideoSource
    {
        private DateTime _position;

        public BitmapVideoSource(Item camera)
        {
            Item = camera;
        }

        public Item Item { get; }

        /// <summary>Frames come at the image's own size, so its aspect ratio is always kept.</summary>
        public void SetKeepAspectRatio(bool keepAspectRatio, bool fillBlack)
        {
        }

        /// <summary>Goes to the first frame, which must be readable.</summary>
        public void Init(int width, int height, BitmapFormat format)
        {
            _position = Begin;
            Frame(_position).Dispose();
        }

        /// <summary>Nothing is held open: each frame is read from the file when it is asked for.</summary>
        public void Close()
        {
        }

        public void GoTo(DateTime time, string direction)
        {
            _position = FrameAt(time);
        }

        public object GetAtOrBefore(DateTime time) => Frame(FrameAt(time));
        public object GetBegin() => MoveTo(DateTime.MinValue);
        public object GetEnd() => MoveTo(DateTime.MaxValue);
        public object GetNext() => MoveTo(_position.AddSeconds(1));
        public object GetPrevious() => MoveTo(_position.AddSeconds(-1));
        public object GetNextSequence() => MoveTo(_position.AddMinutes(1));
        public object GetPreviousSequence() => MoveTo(_position.AddMinutes(-1));

        /// <summary>The first frame: the image file's last-write time, to the second.</summary>
        private DateTime Begin
        {
            get
            {
                string path = Path.Combine(Configuration.CameraFolder, Item.FQID.ObjectIdString);
                if (!File.Exists(path))
                {
                    throw new CommunicationMIPException("Camera " + Item.Name + " has no recording.");
                }
                DateTime written = File.GetLastWriteTimeUtc(path);
                return written.AddTicks(-(written.Ticks % TimeSpan.TicksPerSecond));
            }
        }

        /// <summary>The frame at the time, rounded down into the recording, which ends at the present.</summary>
        private DateTime FrameAt(DateTime time)
        {
            DateTime begin = Begin;
            double last = Math.Floor((DateTime.UtcNow - begin).TotalSeconds);
            double second = Math.Floor((time - begin).TotalSeconds);
            return begin.AddSeconds(Math.Max(0, Math.Min(second, last)));
        }

        private BitmapData MoveTo(DateTime time)
        {
            _position = FrameAt(time);
            return Frame(_position);
        }

        private BitmapData Frame(DateTime time)
        {
            return new BitmapData(Item, time, Begin);
        }
    }
}
