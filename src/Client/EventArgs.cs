/*
 * Event payload classes. One carries a bitmap together with a frame rate, a decoding status string
 * and a source size; one carries only a bitmap; one carries a Common.FrameNo; and one carries no
 * data.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelraDex.Client
{
    #region EventArgs
    public class UpdateBmpEventArgs : EventArgs
    {
        /// <summary>
        /// System.Drawing.Size is written out in full because System.Windows, which is also
        /// imported, has its own Size type.
        /// </summary>
        public UpdateBmpEventArgs(Bitmap bmp, decimal fps, string hardwareDecodingStatus, System.Drawing.Size originalSize)
        {
            this.Bmp = bmp;
            this.Fps = fps;
            this.HardwareDecodingStatus = hardwareDecodingStatus;
            this.OriginalSize = originalSize;
        }
        /// <summary>
        /// Only the bitmap is fixed after construction. Fps, HardwareDecodingStatus and
        /// OriginalSize can be changed by any handler that receives the same instance.
        /// </summary>
        public Bitmap Bmp { get; private set; }
        public decimal Fps { get; set; }
        public string HardwareDecodingStatus { get; set; }
        public System.Drawing.Size OriginalSize { get; set; }
    }

    public class UpdateBmpFishEyeControlEventArgs : EventArgs
    {
        public UpdateBmpFishEyeControlEventArgs(Bitmap bmp)
        {
            this.Bmp = bmp;
        }
        public Bitmap Bmp { get; private set; }
    }

    public class ChangeFrameNoFromFishEyeControlEventArgs : EventArgs
    {
        public ChangeFrameNoFromFishEyeControlEventArgs(Common.FrameNo frameNo)
        {
            this.FrameNo = frameNo;
        }
        public Common.FrameNo FrameNo { get; private set; }
    }

    public class NetworkErrorEventArgs : EventArgs
    {
        public NetworkErrorEventArgs()
        { }
    }
    #endregion
}
