using System;
using System.Collections.Generic;
using System.Windows;
using TelraDex.Client;
using Xunit;

namespace TelraDex.Tests
{
    /// <summary>
    /// The mouse in the view: click, drag and wheel, the moves they ask of the dewarp engine, the panorama cut-out.
    /// </summary>
    public class MouseTests
    {
        [Fact]
        public void MouseController_TellsAClickFromADrag()
        {
            var calls = new List<string>();
            MouseControllerManagement mouse = new MouseControllerManagement
            {
                MouseClickFunc = p => calls.Add("click " + p),
                PreMouseDragFunc = p => calls.Add("start " + p),
                MouseDragFunc = p => calls.Add("drag " + p),
            };
            Rect area = new Rect(0, 0, 100, 100);

            mouse.MouseDown(new Point(10, 10));
            // A move of 2 pixels stays a click, reported at the button-up point.
            mouse.MouseMove(new Point(12, 12), area);
            mouse.MouseUp(new Point(12, 12));
            mouse.MouseDown(new Point(10, 10));
            // A move of 20 pixels starts a drag. The start comes with the button-down point, then
            // the drag with the current one.
            mouse.MouseMove(new Point(30, 10), area);
            // A move outside the area gives no drag call.
            mouse.MouseMove(new Point(200, 10), area);
            // Releasing after a drag gives no click and ends the drag.
            mouse.MouseUp(new Point(40, 10));

            Assert.Equal(new[] { "click 12,12", "start 10,10", "drag 30,10" }, calls);
            Assert.False(mouse.IsDragging);
        }

        [Fact]
        public void ClickInOneScreen_GivesTheEndOfTheMoveAndLeavesTheViewWhereItWas()
        {
            using (Fisheye fisheye = new Fisheye())
            using (Client.Dewarp.Dewarp dewarp = new Client.Dewarp.Dewarp(null))
            {
                IntPtr dst = IntPtr.Zero;
                System.Drawing.Size dstSize = System.Drawing.Size.Empty;
                dewarp.SetCorrectionParam(fisheye.Pixels, fisheye.Size, Common.InstallationStyle.Ceiling, 0, 90, 90, -2, -2);
                // The crop size is the fisheye's own 200×200.
                dewarp.CorrectionExecution(ref dst, ref dstSize, fisheye.Size, Common.FishEyeDecodeMode.Crop1PTZ_A, 2);
                Point before = dewarp.GetParamCroppingPosition(1, out _);

                // (100, 20) is near the top middle of the view.
                Assert.True(PanTilt.GetPTZParam(new Point(100, 20), dewarp, 1, out Point start, out Point end));

                // frame 1 looks toward +X with the rim up: the top of the view is farther out
                Assert.Equal(before, start);
                Assert.True(end.X > start.X + 10);
                Assert.Equal(start.Y, end.Y, 6);
                // Asking for the move leaves frame 1's position unchanged.
                Assert.Equal(before, dewarp.GetParamCroppingPosition(1, out _));
                // Frame 9 is refused.
                Assert.False(PanTilt.GetPTZParam(new Point(100, 20), dewarp, 9, out start, out end));
            }
        }

        [Fact]
        public void DragAngles_FollowTheMouseForEachMount()
        {
            // roll, pitch, yaw at the view's top, bottom, left and right middles
            var top = Tuple.Create(0.0, 1.0, 0.2);
            var bottom = Tuple.Create(0.0, 0.5, -0.2);
            var left = Tuple.Create(6.0, 0.8, -0.5);
            var right = Tuple.Create(0.4, 0.8, 0.5);
            var basis = Tuple.Create(0.2, 0.8, 0.0);
            Size view = new Size(100, 100);
            Func<Common.InstallationStyle, Point, Tuple<double, double, double>> drag = (style, move) =>
                PanTilt.GetRollAngleFromMovement(top, bottom, left, right, basis, move, style, view);

            // ceiling: right lowers the roll (across 0, over the 2 pi wrap), down raises the pitch
            var ceiling = drag(Common.InstallationStyle.Ceiling, new Point(50, 20));
            // The left-to-right roll span crosses the wrap: 0.4 − 6.0 + 2π ≈ 0.683. Half the width
            // takes half of it, 0.342, off the basis 0.2, and the result below 0 gains 2π.
            Assert.Equal(0.2 - 0.341593 + 2 * Math.PI, ceiling.Item1, 5);
            // The pitch span is 1.0 − 0.5 = 0.5, so 20 of 100 rows down adds 0.1.
            Assert.Equal(0.8 + 0.1, ceiling.Item2, 9);
            // desktop: the reverse, right raises the roll (here left lowers it, over the wrap)
            var desktop = drag(Common.InstallationStyle.Desktop, new Point(-10, -20));
            // Here the span is 6.0 − 0.4 = 5.6 with no wrap, so 10 of 100 columns left takes 0.56
            // off 0.2. The wrap adds 6.283185, not 2π, for the nine-digit check to hold.
            Assert.Equal(0.2 - 5.6 / 100 * 10 + 6.283185, desktop.Item1, 9);
            // 20 rows up adds 0.1, the reverse of the ceiling.
            Assert.Equal(0.8 + 0.1, desktop.Item2, 9);
            // wall: right lowers the yaw, down raises the pitch, both kept within 90 degrees
            var wall = drag(Common.InstallationStyle.Wall, new Point(10, 1000));
            // The yaw span is 0.5 − (−0.5) = 1.0, so 10 of 100 columns right takes 0.1 off 0.
            Assert.Equal(-0.1, wall.Item3, 9);
            // 1000 rows down would go far past 90 degrees. The pitch stops at 1.570796, which the
            // nine-digit check holds exactly, not π/2.
            Assert.Equal(1.570796, wall.Item2, 9);
        }

        [Fact]
        public void PanoramaCutout_ZoomsAroundItsCentreAndMovesWithinTheImage()
        {
            EleZoomCtrl zoom = new EleZoomCtrl();
            // The display is 400×200 and the source 800×400. The cut-out is in source pixels.
            zoom.SetImageSize(new Size(400, 200), new Size(800, 400));

            zoom.SetZoom(2);
            // At zoom 2 the cut-out is half the source, 400×200, centred: left 200, top 100.
            Assert.Equal(new Rect(200, 100, 400, 200), zoom.CutoutRectangle);

            // a click at the display's right edge centres there, then stops at the image's edge
            zoom.SetCutoutPosition(new Point(400, 100));
            // Display (400, 100) is source (800, 200). Centred there, the cut-out would run to
            // 1000, so it stops at left 400, while top 200 − 100 = 100 fits.
            Assert.Equal(new Rect(400, 100, 400, 200), zoom.CutoutRectangle);
            zoom.SetCutoutPosition(new Point(400, 0));
            // Top 0 − 100 is held at 0.
            Assert.Equal(new Rect(400, 0, 400, 200), zoom.CutoutRectangle);

            EleZoomCtrl copy = (EleZoomCtrl)zoom.Clone();
            copy.SetCutoutPositionOnSrcArea(new Point(-50, 10));
            // On the source area the point sets the top-left corner, not the centre: x −50 is held
            // at 0 and y 10 stays. The clone moves without the original.
            Assert.Equal(new Rect(0, 10, 400, 200), copy.CutoutRectangle);
            Assert.Equal(new Rect(400, 0, 400, 200), zoom.CutoutRectangle);
        }

        [Fact]
        public void DoublePanoramaClick_TurnsTheClickedPointToTheMiddle()
        {
            using (Client.Dewarp.Dewarp dewarp = new Client.Dewarp.Dewarp(null))
            {
                dewarp.SetParamDoublePanoramaPositionRad(0.5, Math.PI / 4, Math.PI / 2);

                // The strip is 200 wide, and the click is at column 150.
                PanTilt.GetDoublePanoramaParam(200, new Point(150, 10), dewarp, out double start, out double center, out double view, out double cutting);

                Assert.Equal(0.5, start, 9);
                Assert.Equal(Math.PI / 4, center, 9);
                // Convert180Degree maps a column to −π/2..π/2 about the middle: column 150 of 200
                // is π/4, which lands on the start 0.5 as the cutting angle.
                Assert.Equal(0.5 + Math.PI / 4, cutting, 9);
                // The left edge maps to −π/2.
                Assert.Equal(-Math.PI / 2, Common.Convert180Degree(0, 200), 9);
            }
        }
    }
}
