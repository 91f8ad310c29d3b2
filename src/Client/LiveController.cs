/*
 * Receives live frames from a camera, shows each one through events and keeps a copy for redrawing
 * later. OpenSession subscribes to the live source. Each frame arrives on the content handler,
 * which, under _LockObject, measures FPS and copies the frame into _redrawImage on a worker task
 * while ShowBitmap raises the display events. The status handler tracks lost video, clears the
 * copy and reports the first disconnect, and Redraw replays the stored copy when no live frame is
 * being shown. CloseSession unsubscribes and resets the state for the next session.
 */
using TelraDex.Client.Log;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Live;

namespace TelraDex.Client
{
    public class LiveController
    {
        private BitmapLiveSource _bmpLiveSource;
        private Task _redrawTask;
        private bool _isLiveDraw;
        private bool _isLiveShowBitmap = true;
        private bool _showBitmap;
        private bool _networkConnection = true;
        /// <summary>
        /// m_sw times each stage of a frame in milliseconds. Slots 0 to 4 of processingTimes hold
        /// the times for correction, bitmap creation, UpdateBmpEvent, the fisheye wait and the
        /// redraw-copy wait, and they are only written to debug output.
        /// </summary>
        Stopwatch m_sw = new Stopwatch();
        long[] processingTimes = new long[10];

        private FpsMeasurement _fpsMeasure = new FpsMeasurement();

        /// <summary>
        /// This holds unmanaged memory from AllocCoTaskMem that this class owns. It is freed when
        /// the frame size changes and in RedrawImageDefault, and it is touched while _LockObject is
        /// held.
        /// </summary>
        private RedrawParam _redrawImage = new RedrawParam();
        private object _LockObject = new object();

        /// <summary>
        /// When the delegate returns true, ShowBitmap displays dstImg as packed 32-bit pixels of
        /// dstSize. When it returns false, ShowBitmap displays the source frame and raises no
        /// fisheye event.
        /// </summary>
        public delegate bool ImageProcessingFunc_Delegate(out IntPtr dstImg, out Size dstSize, IntPtr srcImg, Size srcSize);
        public ImageProcessingFunc_Delegate ImageProcessingFunc;

        public delegate void ShowMessageFunc_Delegate(ErrorMessageManager.ShowMessageType messageType, Action action = null, string title = "", string message = "");
        public ShowMessageFunc_Delegate ShowMessageFunc;

        public event EventHandler<UpdateBmpEventArgs> UpdateBmpEvent;
        public event EventHandler<UpdateBmpFishEyeControlEventArgs> UpdateBmpFishEyeControlEvent;
        public event EventHandler<NetworkErrorEventArgs> NetworkErrorEvent;
        public CommonLogHelper CommonLog { get; set; }

        private class RedrawParam
        {
            public IntPtr Ptr { get; set; }
            public int Width { get; set; } = 0;
            public int Height { get; set; } = 0;
            public int Stride { get; set; } = 0;
            public string HardwareDecodingStatus { get; set; } = "";
        }
        public void OpenSession(Item cameraItem)
        {
            if (cameraItem == null)
            {
                return;
            }

            // The source is created only once, so calling this again while a session is open does
            // nothing, even for a different camera.
            if (_bmpLiveSource == null)
            {
                _bmpLiveSource = new BitmapLiveSource(cameraItem, BitmapFormat.MaxResolution);
                _bmpLiveSource.LiveContentEvent += BitmapLiveSourceLiveContentEvent;
                _bmpLiveSource.LiveStatusEvent += BitmapLiveSourceLiveStatusEvent;
                _bmpLiveSource.Width = 0;
                _bmpLiveSource.Height = 0;
                _bmpLiveSource.SetKeepAspectRatio(true, false);
                _bmpLiveSource.Init();
                _bmpLiveSource.LiveModeStart = true;
                _bmpLiveSource.SingleFrameQueue = true;

            }
        }
        public void CloseSession()
        {
            if (_bmpLiveSource != null)
            {
                _bmpLiveSource.LiveContentEvent -= BitmapLiveSourceLiveContentEvent;
                _bmpLiveSource.LiveStatusEvent -= BitmapLiveSourceLiveStatusEvent;
                _bmpLiveSource.LiveModeStart = false;
                _bmpLiveSource.Close();
                _bmpLiveSource = null;
            }

            // If a replay started by Redraw is currently running, this waits for it so it does not
            // outlive the session.
            if (_redrawTask != null && _redrawTask.Status == TaskStatus.Running)
            {
                _redrawTask.Wait();
                _redrawTask = null;
            }

            // Resetting here means the next session's Fps reads -1 until it has measured a full
            // second.
            _fpsMeasure.Reset();
            _networkConnection = true;
        }

        public void Redraw()
        {
            // The replay is skipped while ShowBitmap runs, and also while a live frame is being
            // handled with live display on, because that frame will be shown anyway. When the
            // buffer is empty, ShowBitmap returns at once because the pointer is zero.
            if (_showBitmap)
            {
                return;
            }

            if (_isLiveDraw)
            {
                if (_isLiveShowBitmap == true)
                {
                    return;
                }
            }

            _redrawTask = Task.Run(() =>
            {
                lock (_LockObject)
                {
                    ShowBitmap(_redrawImage.Ptr, _redrawImage.Width, _redrawImage.Height, _redrawImage.Stride, _redrawImage.HardwareDecodingStatus);
                }
            });

        }

        ~LiveController()
        {
            // Releases the unmanaged redraw buffer.
            RedrawImageDefault();
        }

        public void Suspend()
        {
            // Live frames are then no longer displayed, but they are still copied, so Redraw can
            // show the newest one.
            this._isLiveShowBitmap = false;
        }

        public void Resume()
        {
            this._isLiveShowBitmap = true;
        }

        //ネットワークの切断してから、MakeRedrawImageの処理など環境によっては処理時間がかかるので
        //BitmapLiveSourceLiveStatusEvent内で処理し、呼び出しもとから取得する。
        //ネットワークが切断後も、個別描画・コントロール同期は有効となる。
        public bool CheckNetworkConnection()
        {
            return _networkConnection;
        }

        private void BitmapLiveSourceLiveStatusEvent(object sender, EventArgs e)
        {

            if ((e as LiveStatusEventArgs).CurrentStatusFlags.HasFlag(StatusFlags.VideoLost))
            {
                RedrawImageDefault();

                // The old value is saved so that the notification fires only when the state
                // changes from connected to lost. Repeated VideoLost statuses stay silent until
                // some other status sets the flag back to true.
                bool tempNetworkConnection = _networkConnection;
                _networkConnection = false;

                //ネットワーク切断通知を行う（最初のみ）
                if (tempNetworkConnection == true)
                {
                    NetworkErrorEvent?.Invoke(this, new NetworkErrorEventArgs());
                    WriteLog(Log.CommonLog.OutputType.Error, "BitmapLiveSourceLiveStatusEvent：The network has been disconnected.");
                    ShowMessageFunc?.Invoke(ErrorMessageManager.ShowMessageType.StreamError);
                }
            }
            else
            {

                _networkConnection = true;

            }

            // Status events are passed on as well; the content handler acts only when the
            // arguments carry bitmap content.
            BitmapLiveSourceLiveContentEvent(sender, e);

        }
        private void BitmapLiveSourceLiveContentEvent(object sender, EventArgs e)
        {
            // This is set before taking the lock, so Redraw sees a frame in progress even while
            // this thread waits. The finally block clears it on every exit, early returns
            // included.
            _isLiveDraw = true;
            try
            {
                lock (_LockObject)
                {
                    LiveContentEventArgs args = e as LiveContentEventArgs;
                    if (args == null)
                        return;

                    if (args.LiveContent == null)
                    {
                        Trace.WriteLine("Connection lost to server ...");
                        return;
                    }
                    if (!(args.LiveContent is LiveSourceBitmapContent))   // this happens when connection is lost
                        return;

                    using (LiveSourceBitmapContent bitmapContent = args.LiveContent as LiveSourceBitmapContent)
                    {

                        // Counted for every received frame, even while display is suspended.
                        _fpsMeasure.Measurement();

                        processingTimes[0] = 0;
                        processingTimes[1] = 0;
                        processingTimes[2] = 0;
                        processingTimes[3] = 0;
                        processingTimes[4] = 0;

                        m_sw.Restart();

                        int width = bitmapContent.GetPlaneWidth(0);
                        int height = bitmapContent.GetPlaneHeight(0);
                        int stride = bitmapContent.GetPlaneStride(0);
                        IntPtr ptr = bitmapContent.GetPlanePointer(0);
                        string hardwareDecodingStatus = bitmapContent.HardwareDecodingStatus;

                        // The copy runs at the same time as the display, and both read the same
                        // plane.
                        Task taskRedrawImageCreation = Task.Run(() =>
                        {
                            MakeRedrawImage(bitmapContent);
                        });

                        if (_isLiveShowBitmap)
                        {
                            ShowBitmap(ptr, width, height, stride, hardwareDecodingStatus);
                        }

                        try
                        {
                            // After a one-second timeout it logs and keeps waiting, so the copy
                            // never reads the plane after the content is disposed at the end of
                            // this block.
                            if (taskRedrawImageCreation.Wait(1000) == false)
                            {
                                WriteLog(Log.CommonLog.OutputType.Error, "BitmapLiveSourceLiveContentEvent：Creation of redrawing image failed.");
                                taskRedrawImageCreation.Wait();
                            }

                            processingTimes[4] = m_sw.ElapsedMilliseconds;
                            m_sw.Restart();

                            string msg = $"+++, 補正:{processingTimes[0]}, To Bitmap:{processingTimes[1]}, To ImageSource(描画):{processingTimes[2]}, 魚眼コントロール用画像作成待ち:{processingTimes[3]}, 再描画用データ作成待ち:{processingTimes[4]}";
                            Debug.WriteLine(msg);
                        }
                        catch (OutOfMemoryException ex)
                        {
                            // Running out of memory is logged and not rethrown, so the frame is
                            // dropped.
                            WriteLog(Log.CommonLog.OutputType.Error, $"BitmapLiveSourceLiveContentEvent：{ex.Message}\n{ex.StackTrace}");
                        }
                    }
                }
            }
            finally
            {
                _isLiveDraw = false;
            }
        }

        //ライブ画像の再描画用画像データを作る
        private void MakeRedrawImage(LiveSourceBitmapContent bitmapContent)
        {
            if (bitmapContent == null)
            {
                return;
            }

            int getWidth = bitmapContent.GetPlaneWidth(0);
            int getHeight = bitmapContent.GetPlaneHeight(0);
            int getStride = bitmapContent.GetPlaneStride(0);
            IntPtr getPtr = bitmapContent.GetPlanePointer(0);
            string hardwareDecodingStatus = bitmapContent.HardwareDecodingStatus;

            //finallyブロック直前での割り込み防止
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {

            }
            finally
            {
                //サイズ候補が変わった時、メモリを開放し直す
                if (_redrawImage.Width != getWidth || _redrawImage.Height != getHeight)
                {
                    // The pointer is zero on first use and after RedrawImageDefault, so there is
                    // nothing to free then.
                    if (_redrawImage.Ptr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(_redrawImage.Ptr);
                    }
                    _redrawImage.Ptr = Marshal.AllocCoTaskMem(getStride * getHeight);

                    _redrawImage.Width = getWidth;
                    _redrawImage.Height = getHeight;
                    _redrawImage.Stride = getStride;
                    _redrawImage.HardwareDecodingStatus = hardwareDecodingStatus;
                }

                // Every frame fills the buffer with stride × height bytes from the live plane,
                // even when the size is unchanged.
                Common.CopyTo(_redrawImage.Ptr, getPtr, getStride * getHeight);
            }

        }

        private void ShowBitmap(IntPtr ptr, int width, int height, int stride, string hardwareDecodingStatus)
        {
            // The flag stays true while this runs, so Redraw does not start a replay in parallel.
            _showBitmap = true;

            // Nothing is shown when the pointer is zero or the size is zero, as happens when
            // Redraw finds the buffer cleared.
            if (ptr == IntPtr.Zero || width == 0 || height == 0)
            {
                _showBitmap = false;
                return;
            }

            // The source values are kept because ptr and the size may be swapped for the converted
            // image below.
            IntPtr srcPtr = ptr;
            int srcWidth = width;
            int srcHeight = height;
            int srcStride = stride;
            Size fisheyeBmpSize = new Size(width, height);

            bool canStretch = true;
            if (ImageProcessingFunc != null)
            {
                canStretch = ImageProcessingFunc(out IntPtr convertedPtr, out Size convertedSize, ptr, new Size(width, height));

                if (canStretch)
                {
                    ptr = convertedPtr;
                    width = convertedSize.Width;
                    height = convertedSize.Height;
                    // Assumes packed 32-bit pixels, so a width of 1280 gives a stride of 5120
                    // bytes.
                    stride = width * 4;
                }
            }



            processingTimes[0] = m_sw.ElapsedMilliseconds;
            m_sw.Restart();
            Task taskFisheyeControlPic = null;
            // When no processing function is set, canStretch stays true and the fisheye event
            // receives the unconverted frame.
            if (canStretch)
            {
                taskFisheyeControlPic = Task.Run(() =>
                {
                    // The bitmap wraps the given memory and is disposed once the handlers return,
                    // so handlers must copy anything they keep.
                    using (Bitmap bitmap = new Bitmap(srcWidth, srcHeight, srcStride, PixelFormat.Format32bppRgb, srcPtr))
                    {
                        //魚眼の処理はScaleBilinearを使って補正しているので
                        //ネイティブコードでの抽出でサイズが変わった際の補正後画像の歪み防止
                        //srtPtr画像で処理を行う
                        UpdateBmpFishEyeControlEvent?.Invoke(this, new UpdateBmpFishEyeControlEventArgs(bitmap));
                    }
                });

            }

            using (Bitmap bitmap = new Bitmap(width, height, stride, PixelFormat.Format32bppRgb, ptr))
            {

                processingTimes[1] = m_sw.ElapsedMilliseconds;
                m_sw.Restart();

                // fisheyeBmpSize passes the size of the source frame, which can differ from the
                // size of the bitmap shown.
                UpdateBmpEvent?.Invoke(this, new UpdateBmpEventArgs(bitmap, _fpsMeasure.Fps, hardwareDecodingStatus, fisheyeBmpSize));

                processingTimes[2] = m_sw.ElapsedMilliseconds;
                m_sw.Restart();
            }

            if (taskFisheyeControlPic != null)
            {
                // Waiting here keeps srcPtr valid until the fisheye handlers have finished with
                // it.
                if (taskFisheyeControlPic.Wait(1000) == false)
                {
                    WriteLog(Log.CommonLog.OutputType.Error, "ShowBitmap：Fisheye control image creation processing failed.");
                    taskFisheyeControlPic.Wait();
                }
            }

            processingTimes[3] = m_sw.ElapsedMilliseconds;
            m_sw.Restart();

            Common.SetAutoResetEvent();

            _showBitmap = false;
        }

        //モーションの色付けを削除し、再描画データをデフォルトに戻す
        public void RedrawImageDefault()
        {
            // The content handler holds this lock while MakeRedrawImage writes the buffer, and
            // Redraw holds it while replaying, so the buffer is never freed under either of them.
            lock (_LockObject)
            {
                if (_redrawImage.Ptr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(_redrawImage.Ptr);
                }
                _redrawImage.Ptr = IntPtr.Zero;
                _redrawImage.Width = 0;
                _redrawImage.Height = 0;
                _redrawImage.Stride = 0;
                _redrawImage.HardwareDecodingStatus = "";
            }
        }

        private void WriteLog(Log.CommonLog.OutputType type, string message)
        {
            // Does nothing when CommonLog is null.
            CommonLog?.WriteLog(type, message);
        }
    }
}
