/*
 * Test helpers: a fisheye image in unmanaged memory whose pixel colours encode the direction each
 * one shows, a wrapper that runs the dewarp engine for one screen as a view item would, and a
 * temporary camera folder published in an environment variable. Fisheye and CameraFolder hold
 * resources until Dispose, and Pixels is invalid after it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using TelraDex.Client;
using Xunit;

namespace TelraDex.Tests
{
    /// <summary>
    /// A synthetic BGR32 fisheye whose colour tells the direction: blue the azimuth (256 steps a turn),
    /// green the distance from the centre (255 at the rim), red 128 inside the image circle.
    /// </summary>
    internal sealed class Fisheye : IDisposable
    {
        public Fisheye(int width = 200, int height = 200)
        {
            Size = new Size(width, height);
            Pixels = Marshal.AllocHGlobal(width * height * 4);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Marshal.WriteInt32(Pixels, (y * width + x) * 4, (int)ColorAt(x + 0.5, y + 0.5));
                }
            }
        }

        public Size Size { get; }
        public IntPtr Pixels { get; }
        /// <summary>
        /// Half the shorter side: 100 for the default 200 by 200.
        /// </summary>
        public double Radius => Math.Min(Size.Width, Size.Height) / 2.0;
        public System.Windows.Point Center => new System.Windows.Point(Size.Width / 2.0, Size.Height / 2.0);

        /// <summary>The source point that an equidistant lens shows at this direction.</summary>
        public System.Windows.Point Equidistant(double azimuthDegree, double thetaDegree)
        {
            // Distance grows linearly with the angle off the axis and reaches the rim at 90
            // degrees. Azimuth 120 and theta 50 give rho 55.6 and the point (72.2, 148.1); y grows
            // downward, so azimuth turns clockwise on screen.
            double rho = Radius * thetaDegree / 90;
            double azimuth = azimuthDegree * Math.PI / 180;
            return new System.Windows.Point(Center.X + rho * Math.Cos(azimuth), Center.Y + rho * Math.Sin(azimuth));
        }

        public uint ColorAt(double x, double y)
        {
            double dx = x - Center.X;
            double dy = y - Center.Y;
            double rho = Math.Sqrt(dx * dx + dy * dy);
            if (rho > Radius)
            {
                return 0xFF000000;
            }
            // Adding a turn before the modulo maps the angle into 0 to 2 pi, which scales to 0 to
            // 256, and the mask folds 256 to 0. Straight below the centre at 50 pixels gives blue
            // 64 and green 127.
            uint azimuth = (uint)((Math.Atan2(dy, dx) + 2 * Math.PI) % (2 * Math.PI) / (2 * Math.PI) * 256) & 0xFF;
            uint distance = (uint)(rho / Radius * 255);
            return 0xFF800000 | distance << 8 | azimuth;
        }

        public void Save(string path)
        {
            // The Bitmap wraps the buffer without copying it, with a stride of width times 4, so
            // Pixels must stay allocated while it is used.
            using (Bitmap bitmap = new Bitmap(Size.Width, Size.Height, Size.Width * 4, PixelFormat.Format32bppRgb, Pixels))
            {
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        public static uint PixelOf(IntPtr image, Size size, int x, int y)
        {
            return (uint)Marshal.ReadInt32(image, (y * size.Width + x) * 4);
        }

        /// <summary>Same direction: the same azimuth (round the turn) and distance, within a few steps.</summary>
        public static void AssertSameDirection(uint expected, uint actual)
        {
            // Red must match, so both pixels lie inside the circle or both lie outside it.
            Assert.Equal(expected >> 16 & 0xFF, actual >> 16 & 0xFF);
            // Compared round the turn: 254 and 1 are 3 steps apart, about 4 degrees, and pass.
            int azimuth = Math.Abs((int)(expected & 0xFF) - (int)(actual & 0xFF));
            Assert.True(Math.Min(azimuth, 256 - azimuth) <= 3, $"azimuth {expected & 0xFF} != {actual & 0xFF}");
            Assert.InRange((int)(actual >> 8 & 0xFF), (int)(expected >> 8 & 0xFF) - 3, (int)(expected >> 8 & 0xFF) + 3);
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(Pixels);
        }
    }

    /// <summary>
    /// The dewarp engine joined to a controller as the view item's Convert joins it, in 1 Screen.
    /// </summary>
    internal sealed class DewarpJoin
    {
        private readonly Client.Dewarp.Dewarp _dewarp = new Client.Dewarp.Dewarp(null);
        /// <summary>
        /// True until the first Convert, which resets the crop positions once from that first
        /// source image.
        /// </summary>
        private bool _initCropPositionReset = true;

        private const Common.FishEyeDecodeMode MODE = Common.FishEyeDecodeMode.Crop1PTZ_A;

        public bool Convert(out IntPtr dstImg, out Size dstSize, IntPtr srcImg, Size srcSize)
        {
            dstImg = IntPtr.Zero;
            dstSize = Size.Empty;
            if (_initCropPositionReset)
            {
                _dewarp.PreviewResetCropPositionSetting(srcImg, srcSize);
                _dewarp.ResetCroppingPosition();
                _initCropPositionReset = false;
            }
            // && runs the correction only when the ceiling, projection 1 parameters were accepted;
            // Convert is true only if both calls return 0.
            return _dewarp.SetCorrectionParam(srcImg, srcSize, Common.InstallationStyle.Ceiling, 1, 90, 90, -2, -2) == 0
                && _dewarp.CorrectionExecution(ref dstImg, ref dstSize, Common.GetCropSize(MODE, srcSize), MODE, 2) == 0;
        }
    }

    /// <summary>
    /// A camera folder of the MIP SDK stand-in for one test.
    /// </summary>
    internal sealed class CameraFolder : IDisposable
    {
        public CameraFolder()
        {
            // The N format gives 32 hex digits, so each instance gets its own folder.
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TelraDexCameras_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.SetEnvironmentVariable("VIDEOOS_CAMERAS", Path);
        }

        public string Path { get; }

        public void Dispose()
        {
            // Setting null removes the variable for the process, and the folder goes with all its
            // contents.
            Environment.SetEnvironmentVariable("VIDEOOS_CAMERAS", null);
            Directory.Delete(Path, true);
        }
    }
}
