/*
 * A window shows an image on a canvas with four numbered labels that the user can drag to pick
 * points on it. SetFishEyeControlPosition places a label from a point in original-image space,
 * after removing half the blank margin and converting to canvas space. Dragging starts in
 * area_MouseLeftButtonDown, which captures the mouse and raises
 * ChangeFrameNoFromFishEyeControlEvent. area_MouseMove then keeps the label on the canvas, and
 * area_MouseLeftButtonUp maps its centre back to image space for MouseUpFunc. The three handlers
 * share _dragTextBlock and _dragOffset, and OriginalImageSize and BlankSpaceSize must be set
 * before either conversion gives meaningful points.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TelraDex;

namespace TelraDex.Client
{
    /// <summary>
    /// FishEyeControlWpfUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FishEyeControlWpfUserControl : Window
    {
        public string CameraName
        {
            get { return nameTextBlock.Text; }
            set { nameTextBlock.Text = value; }
        }

        public Canvas ImageControl
        {
            get { return fisheyeCanvas; }
            set { fisheyeCanvas = value; }
        }

        public Size OriginalImageSize
        {
            get { return _originalImageSize; }
            set { _originalImageSize = value; }
        }

        public Size BlankSpaceSize
        {
            get { return _blankSpaceSize; }
            set { _blankSpaceSize = value; }
        }

        public Common.FishEyeDecodeMode DecodeMode
        {
            get { return _decodeMode; }
            set { _decodeMode = value; }
        }

        /// <summary>
        /// Non-null only between a left press on a label and its release; the move and up handlers
        /// act only on this label.
        /// </summary>
        TextBlock _dragTextBlock = null;
        /// <summary>
        /// Where the press landed inside the label, so the grabbed point stays under the cursor
        /// while dragging.
        /// </summary>
        Point _dragOffset = new Point();

        Size _originalImageSize = new Size();
        Size _blankSpaceSize = new Size();

        Common.FishEyeDecodeMode _decodeMode;

        public event EventHandler<ChangeFrameNoFromFishEyeControlEventArgs> ChangeFrameNoFromFishEyeControlEvent;
        public delegate bool MouseDownFunc_Delegate();
        /// <summary>
        /// When unset or returning true, dragging is refused entirely.
        /// </summary>
        public MouseDownFunc_Delegate IsDewarpTaskFunc;
        public delegate void MouseClickFunc_Delegate(Point mouseClickPos);
        /// <summary>
        /// Receives the dropped label's centre in original-image coordinates, blank margin
        /// included.
        /// </summary>
        public MouseClickFunc_Delegate MouseUpFunc;
        public FishEyeControlWpfUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// フレーム番号の色を変更する
        /// </summary>
        public void ChangeColorOfFrameNo(Common.FrameNo frameNo)
        {
            // The label for the given frame turns red and the other three blue; any other value
            // makes all four blue.
            switch (frameNo)
            {
                case Common.FrameNo.areaA:
                    area1.Foreground = Brushes.Red;
                    area2.Foreground = Brushes.Blue;
                    area3.Foreground = Brushes.Blue;
                    area4.Foreground = Brushes.Blue;
                    return;
                case Common.FrameNo.areaB:
                    area1.Foreground = Brushes.Blue;
                    area2.Foreground = Brushes.Red;
                    area3.Foreground = Brushes.Blue;
                    area4.Foreground = Brushes.Blue;
                    return;
                case Common.FrameNo.areaC:
                    area1.Foreground = Brushes.Blue;
                    area2.Foreground = Brushes.Blue;
                    area3.Foreground = Brushes.Red;
                    area4.Foreground = Brushes.Blue;
                    return;
                case Common.FrameNo.areaD:
                    area1.Foreground = Brushes.Blue;
                    area2.Foreground = Brushes.Blue;
                    area3.Foreground = Brushes.Blue;
                    area4.Foreground = Brushes.Red;
                    return;
                default:
                    area1.Foreground = Brushes.Blue;
                    area2.Foreground = Brushes.Blue;
                    area3.Foreground = Brushes.Blue;
                    area4.Foreground = Brushes.Blue;
                    return;
            }
        }

        /// <summary>
        /// フレーム番号の表示を変更する
        /// </summary>
        public void ChangeVisibilityOfFrameNo(Common.FishEyeDecodeMode decodeMode)
        {
            //切り出し数に応じてフレーム番号を非可視化する
            switch (decodeMode)
            {
                // Only the first label shows for a single crop, all four for four crops, and every
                // other mode hides them all.
                case Common.FishEyeDecodeMode.Crop1PTZ_A:
                    area1.Visibility = System.Windows.Visibility.Visible;
                    area2.Visibility = System.Windows.Visibility.Hidden;
                    area3.Visibility = System.Windows.Visibility.Hidden;
                    area4.Visibility = System.Windows.Visibility.Hidden;
                    return;
                case Common.FishEyeDecodeMode.Crop4PTZ:
                    area1.Visibility = System.Windows.Visibility.Visible;
                    area2.Visibility = System.Windows.Visibility.Visible;
                    area3.Visibility = System.Windows.Visibility.Visible;
                    area4.Visibility = System.Windows.Visibility.Visible;
                    return;
                default:
                    area1.Visibility = System.Windows.Visibility.Hidden;
                    area2.Visibility = System.Windows.Visibility.Hidden;
                    area3.Visibility = System.Windows.Visibility.Hidden;
                    area4.Visibility = System.Windows.Visibility.Hidden;
                    return;
            }
        }

        /// <summary>
        /// フレーム番号の変更
        /// </summary>
        public bool SetFishEyeControlPosition(Point pos, Common.FrameNo frameNo)
        {
            bool isSuccess = true;

            pos.X -= _blankSpaceSize.Width / 2.0;
            pos.Y -= _blankSpaceSize.Height / 2.0;

            Point setPoint = Common.ConvertSpace(_originalImageSize.Width, _originalImageSize.Height, fisheyeCanvas.ActualWidth, fisheyeCanvas.ActualHeight, pos);

            // Replaced in every valid case; for an unknown frame it goes unused because isSuccess
            // is false.
            TextBlock areaTextBlock = new TextBlock();
            switch (frameNo)
            {
                case Common.FrameNo.areaA:
                    areaTextBlock = area1;
                    break;
                case Common.FrameNo.areaB:
                    areaTextBlock = area2;
                    break;
                case Common.FrameNo.areaC:
                    areaTextBlock = area3;
                    break;
                case Common.FrameNo.areaD:
                    areaTextBlock = area4;
                    break;
                default:
                    isSuccess = false;
                    break;
            }
            if (isSuccess)
            {
                // Offsetting by half the label's size centres it on the point; before layout
                // ActualWidth is 0, so the top-left corner lands on the point instead.
                Canvas.SetLeft(areaTextBlock, setPoint.X - areaTextBlock.ActualWidth / 2.0);
                Canvas.SetTop(areaTextBlock, setPoint.Y - areaTextBlock.ActualHeight / 2.0);
            }

            return isSuccess;
        }

        private void area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsDewarpTaskFunc == null || this.IsDewarpTaskFunc())
            {
                return;
            }

            TextBlock area = sender as TextBlock;
            if (area != null)
            {
                _dragTextBlock = area;
                _dragOffset = e.GetPosition(area);
                // Capture keeps move and up events arriving at this label even when the pointer
                // outruns it.
                area.CaptureMouse();

                int frameNo = 0;
                // The frame number comes from the label's displayed text cast to the enum; if the
                // text is not numeric, no event is raised, but the drag still proceeds.
                if (int.TryParse(area.Text, out frameNo))
                {
                    ChangeFrameNoFromFishEyeControlEvent?.Invoke(this, new ChangeFrameNoFromFishEyeControlEventArgs((Common.FrameNo)frameNo));
                }
            }
        }

        private void area_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragTextBlock == (sender as TextBlock))
            {
                _dragTextBlock.ReleaseMouseCapture();
                // The label's centre, the inverse of the half-size offset applied when positioning
                // it.
                Point transformedMouseClickPos = new Point(Canvas.GetLeft(_dragTextBlock) + _dragTextBlock.ActualWidth / 2.0, Canvas.GetTop(_dragTextBlock) + _dragTextBlock.ActualHeight / 2.0);

                Point canonicalizedMouseClickPos = Common.ConvertSpace(fisheyeCanvas.ActualWidth, fisheyeCanvas.ActualHeight, _originalImageSize.Width, _originalImageSize.Height, transformedMouseClickPos);

                canonicalizedMouseClickPos.X += _blankSpaceSize.Width / 2.0;
                canonicalizedMouseClickPos.Y += _blankSpaceSize.Height / 2.0;

                MouseUpFunc?.Invoke(canonicalizedMouseClickPos);

                // Ends the drag so later moves over this label no longer move it.
                _dragTextBlock = null;
            }
        }

        private void area_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragTextBlock == (sender as TextBlock))
            {
                Point mousePosition = Mouse.GetPosition(this.fisheyeCanvas);
                double left = mousePosition.X - _dragOffset.X;
                double top = mousePosition.Y - _dragOffset.Y;

                // Clamps the position so the label's centre stays inside the canvas. With a canvas
                // 400 wide and a label 20 wide, left is held between -10 and 390, so the centre
                // stays between 0 and 400.
                left = Math.Min(left, fisheyeCanvas.ActualWidth - _dragTextBlock.ActualWidth / 2.0);
                left = Math.Max(left, -_dragTextBlock.ActualWidth / 2.0);
                top = Math.Min(top, fisheyeCanvas.ActualHeight - _dragTextBlock.ActualHeight / 2.0);
                top = Math.Max(top, -_dragTextBlock.ActualHeight / 2.0);

                Canvas.SetLeft(_dragTextBlock, left);
                Canvas.SetTop(_dragTextBlock, top);
            }
        }
    }
}
