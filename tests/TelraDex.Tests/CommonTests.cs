/*
 * Unit tests of the client's static helpers: quarter hit-testing, zoom clamping, crop sizes per
 * decode mode, quartic easing, drawing a selection border, text overlay and toolbar icons. Inputs
 * sit on boundaries so that exact results pin the edge rules, and two helpers at the end make a
 * solid bitmap and count the pixels that left its colour.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using TelraDex.Client;
using Xunit;
using Point = System.Windows.Point;

namespace TelraDex.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// The 200 by 100 area splits at x 100 and y 50 into A top left, B top right, C bottom left
        /// and D bottom right; the middle column and row fall to the right and bottom quarters.
        /// </summary>
        [Fact]
        public void GetFrameNo_GivesTheQuarterAsMouseClick4PTZReadsIt()
        {
            Assert.Equal(Common.FrameNo.areaA, Common.GetFrameNo(new Point(10, 10), 200, 100));
            Assert.Equal(Common.FrameNo.areaB, Common.GetFrameNo(new Point(100, 49), 200, 100));
            Assert.Equal(Common.FrameNo.areaC, Common.GetFrameNo(new Point(99, 50), 200, 100));
            Assert.Equal(Common.FrameNo.areaD, Common.GetFrameNo(new Point(190, 90), 200, 100));
        }

        /// <summary>
        /// A ratio a hair above 1 still counts as not zoomed. The wheel ratio stays within 1 to 32:
        /// a backward turn from 1.05 with step 1.1 ends at 1, a forward one from 31 stops at 32,
        /// and one from 2 gives 2.2.
        /// </summary>
        [Fact]
        public void Zoom_IsZoomedInOnlyAboveOneAndClampsTheWheelRatio()
        {
            Assert.False(Zoom.IsZoomValue(1.0));
            Assert.False(Zoom.IsZoomValue(1.0 + 1e-6));
            Assert.True(Zoom.IsZoomValue(1.1));
            Assert.Equal(1.0, Zoom.CalculationZoomRatio(-120, 1.05, 1.1));
            Assert.Equal(32.0, Zoom.CalculationZoomRatio(120, 31, 1.1));
            Assert.Equal(2.2, Zoom.CalculationZoomRatio(120, 2, 1.1), 9);
        }

        /// <summary>
        /// The 1283 by 1022 source shows the rounding: the square modes give 1020 by 1020, just
        /// under the shorter side, Panorama gives half that height, and FishEye and Crop6PTZ give
        /// the source size.
        /// </summary>
        [Fact]
        public void GetCropSize_GivesEachModesOutputSize()
        {
            Size source = new Size(1283, 1022);
            Assert.Equal(source, Common.GetCropSize(Common.FishEyeDecodeMode.FishEye, source));
            Assert.Equal(new Size(1020, 1020), Common.GetCropSize(Common.FishEyeDecodeMode.Crop1PTZ_A, source));
            Assert.Equal(new Size(1020, 1020), Common.GetCropSize(Common.FishEyeDecodeMode.Crop4PTZ, source));
            Assert.Equal(new Size(1020, 510), Common.GetCropSize(Common.FishEyeDecodeMode.Panorama, source));
            Assert.Equal(new Size(1020, 1020), Common.GetCropSize(Common.FishEyeDecodeMode.WPanorama, source));
            Assert.Equal(source, Common.GetCropSize(Common.FishEyeDecodeMode.Crop6PTZ, source));
        }

        /// <summary>
        /// Arguments read as time, start, change and duration: time 0 gives 10, the half time 4
        /// gives 12.5 and time 8 gives 10 + 5; one eighth in, the slow start keeps the value within
        /// 0.1 of 10.
        /// </summary>
        [Fact]
        public void EasingInOutQuart_RunsFromStartToEnd()
        {
            Assert.Equal(10, Common.EasingInOutQuart(0, 10, 5, 8), 9);
            Assert.Equal(12.5, Common.EasingInOutQuart(4, 10, 5, 8), 9);
            Assert.Equal(15, Common.EasingInOutQuart(8, 10, 5, 8), 9);
            Assert.InRange(Common.EasingInOutQuart(1, 10, 5, 8), 10, 10.1);
        }

        /// <summary>
        /// In a 100 by 80 bitmap quarter D spans x 50 to 99 and y 40 to 79; width 3 paints its
        /// outer three rows and columns yellow, and leaves (53, 43) inward and everything outside
        /// the quarter blue.
        /// </summary>
        [Fact]
        public void DrawingSelectFrame_ColoursOnlyTheChosenQuartersBorder()
        {
            using (Bitmap bmp = Filled(100, 80, Color.Blue))
            {
                Common.DrawingSelectFrame(bmp, 3, Common.FrameNo.areaD);

                int yellow = Color.Yellow.ToArgb();
                Assert.Equal(yellow, bmp.GetPixel(50, 40).ToArgb());
                Assert.Equal(yellow, bmp.GetPixel(99, 79).ToArgb());
                Assert.Equal(yellow, bmp.GetPixel(52, 60).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(53, 43).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(75, 60).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(49, 39).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(20, 79).ToArgb());
            }
        }

        /// <summary>
        /// A white and a black background check that the text shows on both; the bitmap is drawn in
        /// place and returned, and an empty string leaves it unchanged.
        /// </summary>
        [Fact]
        public void OverlayString_ChangesPixelsOnlyForAText()
        {
            foreach (Color color in new[] { Color.White, Color.Black })
            {
                using (Bitmap bmp = Filled(120, 60, color))
                {
                    Assert.Same(bmp, Common.OverlayString(bmp, ""));
                    Assert.Equal(0, Changed(bmp, color));

                    Assert.Same(bmp, Common.OverlayString(bmp, "25.0\n1920×1080"));
                    Assert.True(Changed(bmp, color) > 20);
                }
            }
        }

        [Fact]
        public void ToIconFromEnum_GivesAnIconForEachToolbarButton()
        {
            foreach (DewarpPluginViewItemToolbarPlugin.ToolBarItemType type in new[]
            {
                DewarpPluginViewItemToolbarPlugin.ToolBarItemType.DewarpStyle,
                DewarpPluginViewItemToolbarPlugin.ToolBarItemType.FisheyeControl,
                DewarpPluginViewItemToolbarPlugin.ToolBarItemType.InstallationStyle,
                DewarpPluginViewItemToolbarPlugin.ToolBarItemType.CameraSetting,
            })
            {
                using (Image icon = type.ToIconFromEnum())
                {
                    Assert.Equal(new Size(16, 16), icon.Size);
                }
            }
            Assert.Null(DewarpPluginViewItemToolbarPlugin.ToolBarItemType.None.ToIconFromEnum());
        }

        /// <summary>
        /// Format32bppRgb has no alpha channel, so pixels read back opaque and match the opaque
        /// named colours by ToArgb.
        /// </summary>
        private static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }
            return bmp;
        }

        private static int Changed(Bitmap bmp, Color color)
        {
            int changed = 0;
            for (int y = 0; y < bmp.Height; y++)
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    changed += bmp.GetPixel(x, y).ToArgb() == color.ToArgb() ? 0 : 1;
                }
            }
            return changed;
        }
    }
}
