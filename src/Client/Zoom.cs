/*
 * Computes zoom ratios for dewarped views and applies them. A wheel delta scales the current ratio
 * up or down within ZOOM_RATIO_MIN and ZOOM_RATIO_MAX, the result is written to one Dewarp crop,
 * and IsZoomValue reports whether a ratio is above the minimum.
 */
using System;
using System.Windows;
using TelraDex.Client.Dewarp;
namespace TelraDex.Client
{
    public static class Zoom
    {
        public static double ZOOM_RATIO_MIN = 1.0;
        public static double ZOOM_RATIO_MAX = 32.0;


        /// <summary>
        /// A negative delta divides by ratio; zero or a positive delta multiplies. With val 2 and
        /// ratio 1.25 this gives 1.6 or 2.5, and 30 × 1.25 = 37.5 is clamped to 32.
        /// </summary>
        public static double CalculationZoomRatio(int delta, double val, double ratio)
        {
            double zoomRatio = 0.0;

            //ズームイン/ズームアウト処理
            if (delta < 0)
            {
                zoomRatio = val / ratio;
            }
            else
            {
                zoomRatio = val * ratio;
            }

            //最大値と最小値を超えないようコントロール
            zoomRatio = Math.Min(zoomRatio, ZOOM_RATIO_MAX);
            zoomRatio = Math.Max(zoomRatio, ZOOM_RATIO_MIN);
            return zoomRatio;
        }


        /// <summary>
        /// The frame number is passed as the crop index; a null dewarp is ignored.
        /// </summary>
        public static void SetZoomRatioToImageCorrection(Dewarp.Dewarp dewarp, Common.FrameNo frameNo, double zoomRatio)
        {
            if (dewarp != null)
            {
                //カメラに対してズーム値をセットする
                dewarp.SetParamZoomRatio((uint)frameNo, (float)zoomRatio);
            }
        }

        public static bool IsZoomValue(double ratio)
        {
            if (Common.IsGreaterThan(ratio, ZOOM_RATIO_MIN, 1e-05))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
