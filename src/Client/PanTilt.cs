/*
 * Converts mouse clicks and drags on a dewarped camera view into view parameters, and steps
 * animated moves between them. GetPTZParam and GetDoublePanoramaParam query a Dewarp instance for
 * the current and target positions or angles. StartMove drives a caller-supplied step callback
 * frame by frame, pacing itself against an image-update event. GetRollAngleFromMovement turns a
 * drag offset into new roll, pitch and yaw values within fixed limits. ConvertCrop4Position maps a
 * click in a four-quadrant layout into that quadrant's own coordinates, and LockObject is a lock
 * that PlayController takes while processing and drawing each frame.
 */
using System;
using System.Diagnostics;
using TelraDex.Client.Dewarp;
using VideoOS.Platform;
using System.Windows;

namespace TelraDex.Client
{
    public class PanTilt
    {
        /// <summary>
        /// Called once per animation step with the 1-based step index; when it is null, StartMove
        /// still waits for and paces each step.
        /// </summary>
        public Action<int> MoveFunc { get; set; }

        /// <summary>
        /// Blocks the calling thread for the whole animation. Each step's time budget is dewarpTime
        /// / dewarpFrame in whole milliseconds: 1000 ms over 30 frames gives 33 ms, so a step that
        /// took 20 ms sleeps 13 ms more. A dewarpFrame of 0 or less runs no steps.
        /// </summary>
        public void StartMove(int dewarpTime, int dewarpFrame)
        {
            Stopwatch sw = new Stopwatch();
            //アニメーション表示処理開始
            for (int i = 1; i <= dewarpFrame; i++)
            {
                sw.Start();

                //PTZ操作
                MoveFunc?.Invoke(i);

                //処理待ち
                if (!Common.UpdateImageEndEvent.WaitOne(5000))
                {
                    // If no image update is signalled within 5 seconds, the remaining steps are
                    // abandoned and the view stays at the last step issued.
                    return;
                }

                //PTZ処理の時間調整
                if (sw.ElapsedMilliseconds < dewarpTime / dewarpFrame)
                {
                    // 待ち時間が必要な場合
                    System.Threading.Thread.Sleep(dewarpTime / dewarpFrame - (int)sw.ElapsedMilliseconds);
                }
                // Reset stops and zeroes the stopwatch, so the next step's Start measures only
                // that step.
                sw.Reset();
            }
        }

        /// <summary>
        /// Finds where a click would move the crop view without leaving it there. It reads the
        /// current position as startPosition, applies the click so the Dewarp computes the target,
        /// reads that as endPosition, then writes startPosition back, so the caller can animate
        /// from start to end. Returns false at the first failing call; endPosition stays at (0,0)
        /// if it was not read yet.
        /// </summary>
        public static bool GetPTZParam(System.Windows.Point mouseClickPos, Dewarp.Dewarp dewarp, uint cropping_no, out System.Windows.Point startPosition, out System.Windows.Point endPosition)
        {
            bool isSuccess = true;

            //開始位置の保存
            endPosition = new System.Windows.Point();
            startPosition = dewarp.GetParamCroppingPosition(cropping_no, out isSuccess);
            if (isSuccess == false)
            {
                return isSuccess;
            }

            //終了位置をセット
            if (!dewarp.SetParamCroppingPositionOnCropImage(cropping_no, mouseClickPos))
            {
                isSuccess = false;
                return isSuccess;
            }

            //終了位置の取得
            endPosition = dewarp.GetParamCroppingPosition(cropping_no, out isSuccess);
            if (isSuccess == false)
            {
                return isSuccess;
            }

            //開始位置を戻す
            if (!dewarp.SetParamCroppingPosition(cropping_no, startPosition))
            {
                isSuccess = false;
                return isSuccess;
            }
            return isSuccess;
        }

        /// <summary>
        /// Reads the current double-panorama angles, then sets cuttingAngle to startAngle plus the
        /// click's angle from Common.Convert180Degree over areaWidth. The wrap keeps cuttingAngle
        /// within π of startAngle: an offset of 4.0 becomes 4.0 − 2π ≈ −2.28. Only cuttingAngle is
        /// derived; the other three outputs are the values read back.
        /// </summary>
        public static void GetDoublePanoramaParam(double areaWidth, System.Windows.Point mouseClickPos, Dewarp.Dewarp dewarp, out double startAngle, out double centerAngle, out double viewAngle, out double cuttingAngle)
        {
            //開始角度の保存
            dewarp.GetParamDoublePanoramaPositionRad(out startAngle, out centerAngle, out viewAngle);

            cuttingAngle = Common.Convert180Degree(mouseClickPos.X, areaWidth);
            cuttingAngle = cuttingAngle + startAngle;
            if (cuttingAngle - startAngle > Math.PI)
            {
                cuttingAngle = cuttingAngle - 2.0 * Math.PI;
            }
            else if (cuttingAngle - startAngle < -Math.PI)
            {
                cuttingAngle = cuttingAngle + 2.0 * Math.PI;
            }
        }

        /// <summary>
        /// Treats width and height as the whole 2×2 layout and subtracts the quadrant's origin:
        /// areaB is the right half, areaC the bottom half and areaD the bottom-right. In an 800×600
        /// area, (500, 400) in areaD becomes (100, 100). areaA and unknown values come back
        /// unchanged.
        /// </summary>
        public static System.Windows.Point ConvertCrop4Position(Common.FrameNo frameNo, double width, double height, System.Windows.Point pos)
        {
            System.Windows.Point dstPos = new System.Windows.Point(pos.X, pos.Y);
            switch (frameNo)
            {
                case Common.FrameNo.areaA:
                    break;
                case Common.FrameNo.areaB:
                    dstPos.X = pos.X - width / 2;
                    break;
                case Common.FrameNo.areaC:
                    dstPos.Y = pos.Y - height / 2;
                    break;
                case Common.FrameNo.areaD:
                    dstPos.X = pos.X - width / 2;
                    dstPos.Y = pos.Y - height / 2;
                    break;
                default:
                    break;
            }
            return dstPos;
        }

        //4画面以外（通常、目の前現物復元、目の前静止画、俯瞰図）の処理であり、マウスドラッグからロール＆ピッチ角を求める
        public static Tuple<double, double, double> GetRollAngleFromMovement(
            Tuple<double, double, double> top,
            Tuple<double, double, double> bottom,
            Tuple<double, double, double> left,
            Tuple<double, double, double> right,
            Tuple<double, double, double> basisAngle,
            System.Windows.Point movement,
            Common.InstallationStyle installation_style,
            System.Windows.Size cropping_size)
        {
            //4点のパンチルト角度
            double stdLeftP = left.Item1;
            // Each edge's angle span divided by the crop size in pixels gives an angle per pixel
            // of drag; this is multiplied by the movement and applied to the basis angle.
            double stdRightP = right.Item1;
            double stdTopP = top.Item1;
            double stdBottomP = bottom.Item1;
            double stdTopY = top.Item2;
            double stdBottomY = bottom.Item2;
            double stdLeftY = left.Item3;
            double stdRightY = right.Item3;

            //基準のパンチルト角度
            double basisRoll = basisAngle.Item1;
            double basisPitch = basisAngle.Item2;
            double basisYaw = basisAngle.Item3;

            // The result is (roll, pitch, yaw); an axis that an installation style does not move
            // comes back as 0.0.
            double newPanP = 0.0;
            double newPanT = 0.0;
            double newPanY = 0.0;

            if (installation_style.Equals(Common.InstallationStyle.Ceiling)) //天吊り（ドーム）
            {
                double dPanP = 0.0;

                if (stdLeftP < stdRightP)
                {
                    dPanP = Math.Abs((stdLeftP - stdRightP) / cropping_size.Width);
                }
                else
                {
                    // When the left edge angle is not below the right one, the view spans the roll
                    // wrap point, so the span is (ROLL_MAX − left) + right. Left 6.0 and right 0.5
                    // give about 0.783, or about 0.00098 per pixel on an 800-pixel-wide crop.
                    double dPanEx = Math.Abs(stdLeftP - CROP_DATA_ROLL_MAX);
                    dPanP = (stdRightP + dPanEx) / cropping_size.Width;
                }
                newPanP = basisRoll - dPanP * movement.X;
                // C# % keeps the sign, so a negative result stays negative and the next step adds
                // ROLL_MAX: a basis of 0.1 minus a 0.2 drag gives −0.1, then about 6.183.
                newPanP %= CROP_DATA_ROLL_MAX;
                if (newPanP < CROP_DATA_ROLL_MIN)
                {
                    newPanP += CROP_DATA_ROLL_MAX;
                }

                double dPanT = 0.0;

                // When Common.AreEqual, with tolerance 0.1, finds the top and bottom Item1 values
                // equal, the vertical span is the difference of their Item2 values; otherwise it
                // is their sum.
                if (Common.AreEqual(stdTopP, stdBottomP, 0.1))
                {
                    dPanT = Math.Abs(stdBottomY - stdTopY) / cropping_size.Height;
                }
                else
                {
                    dPanT = Math.Abs(stdBottomY + stdTopY) / cropping_size.Height;
                }

                newPanT = basisPitch + dPanT * movement.Y;

                // Pitch is clamped to the PITCH limits before the sign check below.
                if (newPanT < CROP_DATA_PITCH_MIN)
                {
                    newPanT = CROP_DATA_PITCH_MIN;
                }
                else if (newPanT > CROP_DATA_PITCH_MAX)
                {
                    newPanT = CROP_DATA_PITCH_MAX;
                }

                //画像がひっくり返るのを防ぐ
                if (basisPitch < 0.0)
                {
                    // Keeps pitch on the same side of zero as basisPitch, so a drag can reach 0
                    // but cannot cross it.
                    newPanT = Math.Min(newPanT, 0.0);
                }
                else
                {
                    newPanT = Math.Max(newPanT, 0.0);
                }

            }
            else if (installation_style.Equals(Common.InstallationStyle.Desktop))//直置き（円筒）
            {
                double dPanP = 0.0;

                // Desktop mirrors the ceiling case: roll is added and pitch subtracted, so the
                // same drag turns the view the other way. Here the wrap case is left + (ROLL_MAX −
                // right).
                if (stdRightP < stdLeftP)
                {
                    dPanP = (stdLeftP - stdRightP) / cropping_size.Width;
                }
                else
                {
                    dPanP = (stdLeftP + (CROP_DATA_ROLL_MAX - stdRightP)) / cropping_size.Width;
                }
                newPanP = basisRoll + dPanP * movement.X;
                newPanP %= CROP_DATA_ROLL_MAX;
                if (newPanP < CROP_DATA_ROLL_MIN)
                {
                    newPanP += CROP_DATA_ROLL_MAX;
                }

                double dPanT = 0.0;

                if (Common.AreEqual(stdTopP, stdBottomP, 0.1))
                {
                    dPanT = Math.Abs(stdBottomY - stdTopY) / cropping_size.Height;
                }
                else
                {
                    dPanT = Math.Abs(stdBottomY + stdTopY) / cropping_size.Height;
                }
                newPanT = basisPitch - dPanT * movement.Y;

                if (newPanT < CROP_DATA_PITCH_MIN)
                {
                    newPanT = CROP_DATA_PITCH_MIN;
                }
                else if (newPanT > CROP_DATA_PITCH_MAX)
                {
                    newPanT = CROP_DATA_PITCH_MAX;
                }

                //画像がひっくり返るのを防ぐ
                if (basisPitch < 0.0)
                {
                    newPanT = Math.Min(newPanT, 0.0);
                }
                else
                {
                    newPanT = Math.Max(newPanT, 0.0);
                }

            }
            else //壁に設置（円筒）
            {
                // Wall mounting moves yaw instead of roll. Yaw is clamped to its limits rather
                // than wrapped, pitch has no sign restriction, and roll stays 0.0.
                double dPanY = Math.Abs(stdRightY - stdLeftY) / cropping_size.Width;
                newPanY = basisYaw - dPanY * movement.X;

                if (newPanY < CROP_DATA_YAW_MIN)
                {
                    newPanY = CROP_DATA_YAW_MIN;
                }
                else if (newPanY > CROP_DATA_YAW_MAX)
                {
                    newPanY = CROP_DATA_YAW_MAX;
                }

                double dPanT = Math.Abs(stdBottomY - stdTopY) / cropping_size.Height;
                newPanT = basisPitch + dPanT * movement.Y;
                if (newPanT < CROP_DATA_PITCH_MIN)
                {
                    newPanT = CROP_DATA_PITCH_MIN;
                }
                else if (newPanT > CROP_DATA_PITCH_MAX)
                {
                    newPanT = CROP_DATA_PITCH_MAX;
                }
            }
            return Tuple.Create(newPanP, newPanT, newPanY);
        }


        /// <summary>
        /// Limits for the returned angles: roll wraps into [ROLL_MIN, ROLL_MAX), while pitch and
        /// yaw are clamped to symmetric ranges.
        /// </summary>
        static readonly double CROP_DATA_ROLL_MIN = 0.0;
        static readonly double CROP_DATA_ROLL_MAX = 6.283185;
        static readonly double CROP_DATA_PITCH_MIN = -1.570796;
        static readonly double CROP_DATA_PITCH_MAX = 1.570796;
        static readonly double CROP_DATA_YAW_MIN = -1.570796;
        static readonly double CROP_DATA_YAW_MAX = 1.570796;

        /// <summary>
        /// PlayController.ShowBitmapCore holds this lock while processing and drawing each frame,
        /// so any other code that takes it is serialized with frame rendering.
        /// </summary>
        public static object LockObject = new object();
    }
}
