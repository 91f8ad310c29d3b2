/*
 * Runs the dewarp engine on the synthetic 200 by 200 fisheye, whose colours name directions, and
 * checks a view by matching an output pixel against the colour of the source point it should show.
 * xUnit builds the class anew for each test and disposes it afterwards. SetCorrectionParam sets
 * the lens before CorrectionExecution fills _dst and _dstSize, which Output reads; messages the
 * engine asks to show are recorded rather than shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TelraDex.Client;
using TelraDex.Client.Dewarp;
using Xunit;
using Point = System.Windows.Point;

namespace TelraDex.Tests
{
    public class DewarpTests : IDisposable
    {
        private readonly Fisheye _fisheye = new Fisheye();
        private readonly Client.Dewarp.Dewarp _dewarp;
        private readonly List<Tuple<ErrorMessageManager.ShowMessageType, Action>> _messages = new List<Tuple<ErrorMessageManager.ShowMessageType, Action>>();
        /// <summary>
        /// A distinct delegate instance, so Assert.Same can tell that each message carries the
        /// action given to the constructor.
        /// </summary>
        private readonly Action _resetAction = () => { };
        private IntPtr _dst;
        private Size _dstSize;

        public DewarpTests()
        {
            _dewarp = new Client.Dewarp.Dewarp(_resetAction);
            _dewarp.ShowMessageFunc = (type, action, title, message) => _messages.Add(Tuple.Create(type, action));
        }

        public void Dispose()
        {
            _dewarp.Dispose();
            _fisheye.Dispose();
        }

        /// <summary>
        /// Mount and projection vary and the other parameters stay fixed; the result is 0 on
        /// success.
        /// </summary>
        private int SetLens(Common.InstallationStyle style, int projection = 0)
        {
            return _dewarp.SetCorrectionParam(_fisheye.Pixels, _fisheye.Size, style, projection, 90, 90, -2, -2);
        }

        private int Correct(Common.FishEyeDecodeMode mode)
        {
            return _dewarp.CorrectionExecution(ref _dst, ref _dstSize, Common.GetCropSize(mode, _fisheye.Size), mode, 0);
        }

        private uint Output(double x, double y) => Fisheye.PixelOf(_dst, _dstSize, (int)x, (int)y);

        /// <summary>
        /// Azimuth 120 at 50 degrees off the axis lies 55.6 pixels from the centre; with frame 1
        /// centred there, the middle pixel of the 200 by 200 crop must show that point.
        /// </summary>
        [Fact]
        public void OneScreen_ShowsTheChosenSourcePointAtItsCentre()
        {
            SetLens(Common.InstallationStyle.Ceiling);
            Point pos = _fisheye.Equidistant(120, 50);
            Assert.True(_dewarp.SetParamCroppingPosition(1, pos));

            Assert.Equal(0, Correct(Common.FishEyeDecodeMode.Crop1PTZ_A));

            Assert.Equal(new Size(200, 200), _dstSize);
            Fisheye.AssertSameDirection(_fisheye.ColorAt(pos.X, pos.Y), Output(100, 100));
        }

        [Fact]
        public void FourScreen_ShowsFrameOneToFourInTheirQuarters()
        {
            SetLens(Common.InstallationStyle.Ceiling);
            _dewarp.ResetCroppingPosition();

            Assert.Equal(0, Correct(Common.FishEyeDecodeMode.Crop4PTZ));

            // frame n looks at azimuth (n - 1) x 90 degrees, 45 degrees off the axis
            for (int n = 0; n < 4; n++)
            {
                // Quarter middles: n = 0 reads (50, 50), 1 reads (150, 50), 2 reads (50, 150) and
                // 3 reads (150, 150) of the 200 by 200 output.
                Point source = _fisheye.Equidistant(n * 90, 45);
                Fisheye.AssertSameDirection(_fisheye.ColorAt(source.X, source.Y), Output(50 + n % 2 * 100, 50 + n / 2 * 100));
            }
        }

        [Fact]
        public void DoublePanorama_TopStripRunsFromTheStartAzimuth()
        {
            SetLens(Common.InstallationStyle.Ceiling);
            // The start carries an extra full turn; the points expected below, at 135 and 315
            // degrees, show that it is taken modulo 2 pi.
            _dewarp.SetParamDoublePanoramaPositionRad(Math.PI / 2 + 2 * Math.PI, Math.PI / 4, Math.PI / 2);

            Assert.Equal(0, Correct(Common.FishEyeDecodeMode.WPanorama));

            // W/4 of the top strip: start + 45 degrees; the strip's middle row: the centre angle
            Point source = _fisheye.Equidistant(90 + 45, 45);
            Fisheye.AssertSameDirection(_fisheye.ColorAt(source.X, source.Y), Output(50, 50));
            // the bottom strip goes on half a turn later
            source = _fisheye.Equidistant(90 + 180 + 45, 45);
            Fisheye.AssertSameDirection(_fisheye.ColorAt(source.X, source.Y), Output(50, 150));
        }

        [Fact]
        public void WallPanorama_MiddleColumnIsStraightAhead()
        {
            SetLens(Common.InstallationStyle.Wall);

            Assert.Equal(0, Correct(Common.FishEyeDecodeMode.Panorama));

            Assert.Equal(new Size(200, 100), _dstSize);
            // Green holds the distance from the source centre, so 0 to 3 means the lens axis.
            Assert.InRange(Output(100, 50) >> 8 & 0xFF, 0u, 3u);
            // a quarter across looks 45 degrees to the left
            Point source = _fisheye.Equidistant(180, 45);
            Fisheye.AssertSameDirection(_fisheye.ColorAt(source.X, source.Y), Output(50, 50));
        }

        [Fact]
        public void UnsupportedCombinations_ShowTheirErrorWithTheResetAction()
        {
            Assert.Equal((int)InternalError.NoImageErr, Correct(Common.FishEyeDecodeMode.Crop1PTZ_A));

            SetLens(Common.InstallationStyle.Ceiling);
            Assert.Equal((int)InternalError.ConditionErr, Correct(Common.FishEyeDecodeMode.Panorama));
            SetLens(Common.InstallationStyle.Wall);
            Assert.Equal((int)InternalError.ConditionErr, Correct(Common.FishEyeDecodeMode.WPanorama));
            // An undefined mount value 7 and a 4000 by 10 source are refused, and a null pixel
            // pointer gives ParamErr.
            Assert.Equal((int)InternalError.ConditionErr, SetLens((Common.InstallationStyle)7));
            Assert.Equal((int)InternalError.ConditionErr,
                _dewarp.SetCorrectionParam(_fisheye.Pixels, new Size(4000, 10), Common.InstallationStyle.Ceiling, 0, 90, 90, -2, -2));
            Assert.Equal((int)InternalError.ParamErr,
                _dewarp.SetCorrectionParam(IntPtr.Zero, _fisheye.Size, Common.InstallationStyle.Ceiling, 0, 90, 90, -2, -2));

            // Six failures leave four messages, in call order, and each carries the constructor's
            // reset action.
            Assert.Equal(new[]
            {
                ErrorMessageManager.ShowMessageType.DewarpStyleError,
                ErrorMessageManager.ShowMessageType.DewarpStyleError,
                ErrorMessageManager.ShowMessageType.InstallationStyleError,
                ErrorMessageManager.ShowMessageType.ResolutionError,
            }, _messages.ConvertAll(m => m.Item1).ToArray());
            Assert.All(_messages, m => Assert.Same(_resetAction, m.Item2));
        }

        [Fact]
        public void CroppingPosition_ComesBackForEachProjectionAndFailsOutsideTheCircle()
        {
            Assert.False(_dewarp.SetParamCroppingPosition(1, new Point(120, 80)));
            // For every projection 0 to 4 and every mount, (130, 60), 50 pixels from the centre,
            // must turn into angles and back within 6 decimals.
            for (int projection = 0; projection <= 4; projection++)
            {
                foreach (Common.InstallationStyle style in Enum.GetValues(typeof(Common.InstallationStyle)))
                {
                    SetLens(style, projection);
                    Assert.True(_dewarp.SetParamCroppingPosition(2, new Point(130, 60)));
                    Point back = _dewarp.GetParamCroppingPosition(2, out bool ok);
                    Assert.True(ok);
                    Assert.Equal(130, back.X, 6);
                    Assert.Equal(60, back.Y, 6);
                }
            }
            // (5, 5) lies about 134 pixels from the centre, outside the 100-pixel circle; frame 5
            // and frame 0 are refused.
            Assert.False(_dewarp.SetParamCroppingPosition(1, new Point(5, 5)));
            Assert.False(_dewarp.SetParamCroppingPosition(5, new Point(100, 100)));
            _dewarp.GetParamCroppingPosition(0, out bool badNumber);
            Assert.False(badNumber);
        }

        [Fact]
        public void EquidistantLens_PutsHalfTheRadiusAt45Degrees()
        {
            SetLens(Common.InstallationStyle.Ceiling);
            // (100, 150) is straight below the centre at half the radius: the azimuth pi/2 comes
            // back as roll, and projection 0 gives a pitch of 45 degrees, as an equidistant lens
            // does.
            Assert.True(_dewarp.SetParamCroppingPosition(1, new Point(100, 150)));

            Assert.True(_dewarp.GetParamCropPitching(1, out double roll, out double pitch, out double yaw));
            Assert.Equal(Math.PI / 2, roll, 9);
            Assert.Equal(Math.PI / 4, pitch, 9);
            Assert.Equal(0, yaw);
        }

        [Fact]
        public void CenteringOnACropImagePixel_TurnsThatRayToTheCentre()
        {
            // For each mount, the angles under crop pixel (40, 70) of a freshly reset view must,
            // after centring on that pixel, be the angles under the centre (100, 100).
            foreach (Common.InstallationStyle style in Enum.GetValues(typeof(Common.InstallationStyle)))
            {
                SetLens(style);
                _dewarp.ResetCroppingPosition();
                Correct(Common.FishEyeDecodeMode.Crop1PTZ_A);
                Assert.True(_dewarp.GetRollAngleFromCropImgPos(1, out double roll, out double pitch, out double yaw, out bool inImage, 40, 70, 2));
                Assert.True(inImage);

                Assert.True(_dewarp.SetParamCroppingPositionOnCropImage(1, new Point(40, 70)));

                Assert.True(_dewarp.GetRollAngleFromCropImgPos(1, out double newRoll, out double newPitch, out double newYaw, out inImage, 100, 100, 2));
                Assert.Equal(roll, newRoll, 9);
                Assert.Equal(pitch, newPitch, 9);
                Assert.Equal(yaw, newYaw, 9);
            }
        }

        [Fact]
        public void ZoomRatio_IsClampedAndGoesBelowOneOnlyInTheSeamlessZoom()
        {
            bool seamless = false;
            // The lambda reads the local flag at each call, so setting seamless later switches the
            // engine without replacing the function.
            _dewarp.CheckSeamlessZoomFunc = () => seamless;
            SetLens(Common.InstallationStyle.Wall);
            _dewarp.ResetCroppingPosition();
            Correct(Common.FishEyeDecodeMode.Crop1PTZ_A);
            Func<float, double> edgeYaw = ratio =>
            {
                _dewarp.SetParamZoomRatio(1, ratio);
                _dewarp.GetRollAngleFromCropImgPos(1, out double roll, out double pitch, out double yaw, out bool inImage, 200, 100, 0);
                return yaw;
            };

            // at zoom z the view's edge is atan(tan(45 degrees) / z) off its centre
            Assert.Equal(Math.Atan(1 / 32.0), edgeYaw(100), 9);
            // Without seamless zoom 0.5 is raised to 1, putting the edge 45 degrees off; the 100
            // just above came back as 32.
            Assert.Equal(Math.PI / 4, edgeYaw(0.5f), 9);
            seamless = true;
            // With seamless zoom 0.5 stays, widening the edge to atan(2), about 63.4 degrees,
            // while the top clamp of 32 still holds.
            Assert.Equal(Math.Atan(2), edgeYaw(0.5f), 6);
            Assert.Equal(Math.Atan(1 / 32.0), edgeYaw(100), 9);
            Assert.Equal((int)InternalError.ParamErr, _dewarp.SetParamZoomRatio(0, 2));
        }
    }
}
