/*
 * Plays back recorded video from a VideoOS.Platform BitmapVideoSource on one background thread and
 * hands each frame to the UI through events. The public methods only set fields; BitmapFetchThread
 * polls them about every 10 ms, swaps in a newly opened source, runs single-step commands and
 * fetches the frame at or before the requested time. ShowBitmapCore runs ImageProcessingFunc under
 * PanTilt.LockObject and raises the bitmap events. After an error the source is parked for a retry
 * 3 seconds later, and only the first network error of an outage raises NetworkErrorEvent.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Data;
using BitmapData = VideoOS.Platform.Data.BitmapData;
using VideoOS.Platform.Messaging;
using System.Threading.Tasks;
using TelraDex.Client.Log;

namespace TelraDex.Client
{
    public class PlayController
    {
        /// <summary>
        /// The source being played. Only the fetch thread assigns or closes it; other threads hand
        /// over sources through _bitmapVideoSourceNext.
        /// </summary>
        private BitmapVideoSource _bitmapVideoSource;
        /// <summary>
        /// Pending source, guarded by _bitmapVideoSourceNextLock. OpenSession puts a new source
        /// here and the error paths put the failed one back, so on its next pass the loop closes
        /// the old source and initializes whatever is pending.
        /// </summary>
        BitmapVideoSource _bitmapVideoSourceNext;
        /// <summary>
        /// Receives plane 0 of the decoded frame. Returning true makes ShowBitmapCore draw dstImg
        /// at dstSize instead, assuming 4 bytes per pixel and no row padding.
        /// </summary>
        public delegate bool ImageProcessingFunc_Delegate(out IntPtr dstImg, out System.Drawing.Size dstSize, IntPtr srcImg, System.Drawing.Size srcSize);
        public delegate void ShowMessageFunc_Delegate(ErrorMessageManager.ShowMessageType messageType, System.Action action = null, string title = "", string message = "");
        public ImageProcessingFunc_Delegate ImageProcessingFunc;
        public ShowMessageFunc_Delegate ShowMessageFunc;
        /// <summary>
        /// Time the thread should fetch next; DateTime.MinValue means no request is pending.
        /// </summary>
        DateTime _nextToFetchTime;
        /// <summary>
        /// Forces the next fetch and draw even when the time equals the frame already shown;
        /// ShowBitmapCore clears it once it draws.
        /// </summary>
        bool _redisplay = false;
        /// <summary>
        /// Set by CloseSession and cleared by OpenSession; while it is true, the thread closes and
        /// drops the source on every pass.
        /// </summary>
        bool _stopPlayback;
        /// <summary>
        /// Ends the fetch loop and suppresses the per-frame events and messages.
        /// </summary>
        bool _stop;
        public bool Stop { get => _stop; set => _stop = value; }
        /// <summary>
        /// True while ShowBitmapCore runs; the loop starts no step or fetch while it is set.
        /// </summary>
        bool _requestInProgress;
        /// <summary>
        /// Only "Stop" changes behaviour in this class: the source is then repositioned with GoTo
        /// before each fetch.
        /// </summary>
        public string Mode { get; set; }
        /// <summary>
        /// One-shot step request. The loop clears it after a successful step, on close and after a
        /// session-level error, but leaves it set after a failed step, so the step runs again once
        /// a source is restored.
        /// </summary>
        public MyPlayCommand NextCommand { get; set; }
        /// <summary>
        /// Write-only; step commands run and device-information messages are sent only while it is
        /// true.
        /// </summary>
        public bool ParentSelected { private get; set; }
        /// <summary>
        /// Previous and next frame times around the frame last shown; a requested time strictly
        /// between them counts as the same frame.
        /// </summary>
        PlaybackTimeInformationData _currentTimeInformation;
        Thread _fetchThread;
        readonly object _bitmapVideoSourceNextLock = new object();
        readonly System.Diagnostics.Stopwatch m_sw = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Per-stage timings in milliseconds for the trace line written after each frame.
        /// </summary>
        readonly long[] processingTimes = new long[10];
        public CommonLogHelper CommonLog { get; set; }

        public enum MyPlayCommand
        {
            None,
            Start,
            End,
            NextSequence,
            PrevSequence,
            NextFrame,
            PrevFrame,
        }

        /// <summary>
        /// Starts paused with no step pending; the fetch thread is not created until OpenSession.
        /// </summary>
        public PlayController()
        {
            Mode = "Stop";
            NextCommand = MyPlayCommand.None;
            ParentSelected = false;
        }

        /// <summary>
        /// A null item is ignored. The first call starts the fetch thread; later calls only queue a
        /// new source, which the thread swaps in on its next pass, closing the old one. The source
        /// is initialized here and again after the swap. Setting the fetch time to now requests a
        /// first frame.
        /// </summary>
        public void OpenSession(Item cameraItem)
        {
            if (cameraItem == null)
                return;
            if (_fetchThread == null)
            {
                _stop = false;
                _fetchThread = new Thread(BitmapFetchThread);
                _fetchThread.Name = "BitmapFetchThread";
                _fetchThread.Start();
            }
            lock (_bitmapVideoSourceNextLock)
            {
                _bitmapVideoSourceNext = new BitmapVideoSource(cameraItem);
                _bitmapVideoSourceNext.SetKeepAspectRatio(true, false);
                _bitmapVideoSourceNext.Init(0, 0, BitmapFormat.BGR32);
            }

            _nextToFetchTime = DateTime.UtcNow;
            _stopPlayback = false;
        }

        /// <summary>
        /// Does not close the source itself; the flag makes the fetch thread close it. Resetting
        /// _networkConnection lets the next outage be reported again.
        /// </summary>
        public void CloseSession()
        {
            Mode = "Stop";
            _stopPlayback = true;
            _fpsMeasure.Reset();
            _networkConnection = true;
        }

        /// <summary>
        /// Time of the frame last drawn; Redraw requests this time again.
        /// </summary>
        private DateTime _currentShownTime = DateTime.MinValue;
        /// <summary>
        /// False from the first network error until a source is swapped in again or CloseSession
        /// runs; ShowNetworkErrorMessage uses it to notify only once per outage.
        /// </summary>
        private bool _networkConnection = true;
        FpsMeasurement _fpsMeasure = new FpsMeasurement();
        public event EventHandler<UpdateBmpEventArgs> UpdateBmpEvent;
        public event EventHandler<UpdateBmpFishEyeControlEventArgs> UpdateBmpFishEyeControlEvent;
        public event EventHandler<NetworkErrorEventArgs> NetworkErrorEvent;

        /// <summary>
        /// Records one FPS sample per request and queues the time for the fetch thread. The
        /// redisplay flag makes the frame be drawn even if it is the one already shown.
        /// </summary>
        public void UpdateRequest(DateTime time)
        {
            _fpsMeasure.Measurement();
            _nextToFetchTime = time;
            _redisplay = true;
        }

        /// <summary>
        /// Re-fetches and redraws the frame last shown. Before any frame has been drawn, this time
        /// is MinValue, which the loop treats as no request, so nothing happens.
        /// </summary>
        public void Redraw()
        {
            _nextToFetchTime = _currentShownTime;
            _redisplay = true;
        }

        /// <summary>
        /// Maps SmartClient playback command names. Step commands become NextCommand for the fetch
        /// thread, play commands only change Mode, and "PlayForward" and "Play" both mean forward.
        /// A null or unrecognised command is ignored.
        /// </summary>
        public void PlaybackCommand(PlaybackCommandData commandData)
        {
            if (commandData == null) return;
            switch (commandData.Command)
            {
                case "Begin":
                    NextCommand = MyPlayCommand.Start;
                    break;
                case "End":
                    NextCommand = MyPlayCommand.End;
                    break;
                case "Previous":
                    NextCommand = MyPlayCommand.PrevFrame;
                    break;
                case "Next":
                    NextCommand = MyPlayCommand.NextFrame;
                    break;
                case "PreviousSequence":
                    NextCommand = MyPlayCommand.PrevSequence;
                    break;
                case "NextSequence":
                    NextCommand = MyPlayCommand.NextSequence;
                    break;
                case "PlayForward":
                case "Play":
                    Mode = "Forward";
                    break;
                case "PlayReverse":
                    Mode = "Reverse";
                    break;
                case "PlayStop":
                    Mode = "Stop";
                    break;
            }
        }

        public bool CheckNetworkConnection()
        {
            return _networkConnection;
        }

        /// <summary>
        /// Runs until _stop is set. Each pass honours a close, swaps in a pending source, runs one
        /// step command, then fetches the requested time. Any failure parks the source for another
        /// attempt after 3 seconds. On exit the source is closed and _fetchThread is cleared, so a
        /// later OpenSession can start a new thread.
        /// </summary>
        private void BitmapFetchThread()
        {
            bool errorOccured = false;
            try
            {
                while (!_stop)
                {
                    try
                    {
                        if (_stopPlayback)
                        {
                            if (_bitmapVideoSource != null)
                                _bitmapVideoSource.Close();
                            _bitmapVideoSource = null;
                            // Pending step and time requests are dropped along with the source.
                            NextCommand = MyPlayCommand.None;
                            _nextToFetchTime = DateTime.MinValue;
                        }
                        // The null check is made outside the lock, but the swap itself is done
                        // under it, so a concurrent OpenSession cannot change the pending source
                        // midway.
                        if (_bitmapVideoSourceNext != null)
                        {
                            lock (_bitmapVideoSourceNextLock)
                            {
                                if (_bitmapVideoSource != null)
                                    _bitmapVideoSource.Close();
                                _bitmapVideoSource = _bitmapVideoSourceNext;
                                _bitmapVideoSourceNext = null;
                            }
                            _bitmapVideoSource.Init(0, 0, BitmapFormat.BGR32);
                            // A successful swap ends the error back-off and marks the network as
                            // connected again.
                            errorOccured = false;
                            _networkConnection = true;
                        }
                    }
                    catch (ThreadAbortException abort)
                    {
                        // Thread aborts go on to the outer handler, which logs them and ends the
                        // thread.
                        throw abort;
                    }
                    catch (Exception ex)
                    {
                        if (ex is CommunicationMIPException)
                        {
                            ShowNetworkErrorMessage(ex);
                        }
                        else
                        {
                            WriteLog(Log.CommonLog.OutputType.Error, $"BitmapFetchThread：{ex.Message}\n{ex.StackTrace}");
                        }

                        // Keeps a newer pending source if OpenSession queued one; otherwise it
                        // puts the failed source back, so the next pass retries Init on it.
                        errorOccured = true;
                        lock (_bitmapVideoSourceNextLock)
                        {
                            _bitmapVideoSourceNext = _bitmapVideoSourceNext ?? _bitmapVideoSource;
                        }
                        _bitmapVideoSource = null;
                        NextCommand = MyPlayCommand.None;
                        _nextToFetchTime = DateTime.MinValue;
                    }

                    if (errorOccured)
                    {
                        // While errors persist, the swap and Init above are retried every 3
                        // seconds.
                        Thread.Sleep(3000);
                        continue;
                    }

                    // A step needs a selected parent, a pending command, an open source and no
                    // draw in progress.
                    if (ParentSelected && NextCommand != MyPlayCommand.None && _bitmapVideoSource != null && !_requestInProgress)
                    {
                        BitmapData getNext = null;
                        try
                        {
                            switch (NextCommand)
                            {
                                case MyPlayCommand.Start:
                                    getNext = (BitmapData)_bitmapVideoSource.GetBegin();
                                    break;
                                case MyPlayCommand.End:
                                    getNext = (BitmapData)_bitmapVideoSource.GetEnd();
                                    break;
                                case MyPlayCommand.PrevSequence:
                                    getNext = (BitmapData)_bitmapVideoSource.GetPreviousSequence();
                                    break;
                                case MyPlayCommand.NextSequence:
                                    getNext = (BitmapData)_bitmapVideoSource.GetNextSequence();
                                    break;
                                case MyPlayCommand.PrevFrame:
                                    getNext = (BitmapData)_bitmapVideoSource.GetPrevious();
                                    break;
                                case MyPlayCommand.NextFrame:
                                    getNext = _bitmapVideoSource.GetNext() as BitmapData;
                                    break;
                            }
                        }
                        catch (ThreadAbortException abort)
                        {
                            throw abort;
                        }
                        catch (Exception commandException)
                        {
                            if (commandException is CommunicationMIPException)
                            {
                                ShowNetworkErrorMessage(commandException);
                            }
                            else
                            {
                                ShowMessageFunc?.Invoke(ErrorMessageManager.ShowMessageType.MIPSDKError, null, "PlayCommand Error",
                                    "Can’t command playmode due to an SDK error.\nReinstall the plugin and restart the application.");
                                WriteLog(Log.CommonLog.OutputType.Error, $"BitmapFetchThread：{commandException.Message}\n{commandException.StackTrace}");
                            }

                            errorOccured = true;
                            lock (_bitmapVideoSourceNextLock)
                            {
                                _bitmapVideoSourceNext = _bitmapVideoSourceNext ?? _bitmapVideoSource;
                            }
                            _bitmapVideoSource = null;
                            continue;
                        }

                        try
                        {
                            // A frame with zero width or height is not shown but is still
                            // disposed, and the command still counts as done.
                            if (getNext != null && getNext.GetPlaneWidth(0) != 0 && getNext.GetPlaneHeight(0) != 0)
                            {
                                ShowBitmap(getNext);

                                // Posts a Goto so the client's playback time follows the stepped
                                // frame.
                                EnvironmentManager.Instance.PostMessage(new Message("SmartClient.PlaybackCommand",
                                    new PlaybackCommandData(){Command = "Goto",DateTime = getNext.DateTime}));
                            }
                        }
                        catch (ThreadAbortException abort)
                        {
                            throw abort;
                        }
                        catch (Exception displayException)
                        {
                            // Any display failure here is reported as a network error.
                            ShowNetworkErrorMessage(displayException);
                            errorOccured = true;
                            lock (_bitmapVideoSourceNextLock)
                            {
                                _bitmapVideoSourceNext = _bitmapVideoSourceNext ?? _bitmapVideoSource;
                            }
                            _bitmapVideoSource = null;
                            continue;
                        }
                        finally
                        {
                            getNext?.Dispose();
                        }

                        NextCommand = MyPlayCommand.None;
                    }

                    if (_nextToFetchTime != DateTime.MinValue)
                    {
                        if (_nextToFetchTime != _currentShownTime || _redisplay)
                        {
                            if (_bitmapVideoSource != null && !_requestInProgress)
                            {
                                DateTime t = _nextToFetchTime;
                                // Local times are converted to UTC; Utc and Unspecified times pass
                                // through unchanged.
                                DateTime time = t.Kind == DateTimeKind.Local ? t.ToUniversalTime() : t;
                                bool inCurrentScope = _currentTimeInformation != null &&
                                                      _currentTimeInformation.NextTime > time &&
                                                      _currentTimeInformation.PreviousTime < time;
                                // Cleared before fetching, so this request is not fetched again on
                                // the next pass.
                                _nextToFetchTime = DateTime.MinValue;
                                // A time inside the current frame's window needs no fetch unless a
                                // redisplay was requested.
                                if (inCurrentScope == false || _redisplay)
                                {
                                    try
                                    {
                                        if (Mode == "Stop")
                                        {
                                            _bitmapVideoSource.GoTo(time, "Reverse");
                                        }

                                        // "BeforeOrAtGrab"
                                        using (var bitmapData = _bitmapVideoSource.GetAtOrBefore(time) as BitmapData)
                                        {
                                            if (bitmapData != null &&
                                                bitmapData.GetPlaneWidth(0) != 0 &&
                                                bitmapData.GetPlaneHeight(0) != 0)
                                            {
                                                // With no previous frame, a lower bound is made up
                                                // for the window check in ShowBitmap: 10 ms before
                                                // the requested time if that is earlier than the
                                                // frame time, else the frame time itself. A request
                                                // at 505 ms for a frame at 500 ms gives 495 ms.
                                                if (!bitmapData.IsPreviousAvailable)
                                                {
                                                    if (time - TimeSpan.FromMilliseconds(10) < bitmapData.DateTime)
                                                    {
                                                        bitmapData.PreviousDateTime =
                                                            time - TimeSpan.FromMilliseconds(10);
                                                    }
                                                    else
                                                    {
                                                        bitmapData.PreviousDateTime = bitmapData.DateTime;
                                                    }
                                                }

                                                ShowBitmap(bitmapData);
                                            }
                                        }
                                    }
                                    catch (ThreadAbortException abort)
                                    {
                                        throw abort;
                                    }
                                    catch (Exception bitmapDataException)
                                    {
                                        if (bitmapDataException is CommunicationMIPException)
                                        {
                                            ShowNetworkErrorMessage(bitmapDataException);
                                        }
                                        else
                                        {
                                            ShowMessageFunc?.Invoke(ErrorMessageManager.ShowMessageType.MIPSDKError, null, "Get image Error",
                                                "Can’t get image due to an SDK error.\nRestart the application.");
                                            WriteLog(Log.CommonLog.OutputType.Error, $"BitmapFetchThread：{bitmapDataException.Message}\n{bitmapDataException.StackTrace}");
                                        }


                                        errorOccured = true;
                                        lock (_bitmapVideoSourceNextLock)
                                        {
                                            _bitmapVideoSourceNext = _bitmapVideoSourceNext ?? _bitmapVideoSource;
                                        }
                                        _bitmapVideoSource = null;
                                    }
                                }
                            }
                        }
                    }

                    if(_stop == false)
                    {
                        // 10 ms poll interval between passes.
                        Thread.Sleep(10);
                    }
                }
            }
            catch (ThreadAbortException abort)
            {
                // Clears the flag so it does not stay set after an abort that happens during
                // drawing.
                _requestInProgress = false;
                WriteLog(Log.CommonLog.OutputType.Error, $"BitmapFetchThread：{abort.Message}\n{abort.StackTrace}");
            }
            catch (Exception ex)
            {
                EnvironmentManager.Instance.ExceptionHandler("RGBVideoEnhancement.PlaybackThread", ex);
            }

            if (_bitmapVideoSource != null)
            {
                _bitmapVideoSource.Close();
                _bitmapVideoSource = null;
            }

            // Lets OpenSession start a fresh thread.
            _fetchThread = null;
        }

        /// <summary>
        /// If the frame lies inside the current window and no redisplay is pending, only the device
        /// information is sent again. Otherwise the window is rebuilt from the frame's own previous
        /// and next times and the frame is drawn, with _requestInProgress set for the duration even
        /// if drawing throws.
        /// </summary>
        private void ShowBitmap(BitmapData bitmapData)
        {
            if (!_redisplay && _currentTimeInformation != null &&
                _currentTimeInformation.PreviousTime < bitmapData.DateTime &&
                _currentTimeInformation.NextTime > bitmapData.DateTime)
            {
                if (ParentSelected && _stop == false)
                    EnvironmentManager.Instance.SendMessage(
                        new Message("SmartClient.PlaybackDeviceInformation", _currentTimeInformation), null,
                        _bitmapVideoSource.Item.FQID);
                return;
            }

            _nextToFetchTime = bitmapData.DateTime;
            _currentTimeInformation = new PlaybackTimeInformationData() {Item = _bitmapVideoSource.Item.FQID, CurrentTime = bitmapData.DateTime, NextTime = bitmapData.NextDateTime, PreviousTime = bitmapData.PreviousDateTime};
            if (ParentSelected && _stop == false)
                EnvironmentManager.Instance.SendMessage(
                    new Message("SmartClient.PlaybackDeviceInformation", _currentTimeInformation), null,
                    _bitmapVideoSource.Item.FQID);
            _requestInProgress = true;
            try
            {
                ShowBitmapCore(bitmapData);
            }
            finally
            {
                _requestInProgress = false;
            }
        }

        /// <summary>
        /// Skips all work when the frame time equals the one shown and no redisplay is pending, but
        /// records the time in either case.
        /// </summary>
        private void ShowBitmapCore(BitmapData bitmapData)
        {
            if (bitmapData.DateTime != _currentShownTime || _redisplay)
            {
                _redisplay = false;
                for(int i = 0; i < processingTimes.Length; i++)
                {
                    processingTimes[i] = 0;
                }

                m_sw.Restart();
                int plane0Width = bitmapData.GetPlaneWidth(0);
                int plane0Height = bitmapData.GetPlaneHeight(0);
                int plane0Stride = bitmapData.GetPlaneStride(0);
                IntPtr plane0Pointer = bitmapData.GetPlanePointer(0);
                string decodingStatus = bitmapData.HardwareDecodingStatus;
                var beforeProImgSize = new Size(plane0Width, plane0Height);
                // The lock is held through processing, both bitmaps and the wait for the fish-eye
                // task.
                lock (PanTilt.LockObject)
                {
                    bool isSuccess = true;
                    // When ImageProcessingFunc fails, the raw frame values stay in place for the
                    // main display and no fish-eye image is made.
                    if (ImageProcessingFunc != null && _stop == false)
                    {
                        isSuccess = ImageProcessingFunc(out var nowPlaneImage, out var nowImgSize, plane0Pointer, new Size(plane0Width, plane0Height));
                        if (isSuccess)
                        {
                            plane0Pointer = nowPlaneImage;
                            plane0Width = nowImgSize.Width;
                            plane0Height = nowImgSize.Height;
                            plane0Stride = plane0Width * 4;
                        }
                    }
                    processingTimes[0] = this.m_sw.ElapsedMilliseconds;
                    m_sw.Restart();

                    Task task = null;
                    if (isSuccess)
                    {
                        // The fish-eye control always gets the unprocessed plane 0, built on a
                        // worker thread while the main bitmap is raised below.
                        task = Task.Run(() =>
                        {
                            // This Bitmap constructor wraps the existing pixel buffer without
                            // copying it, so bitmapData must stay alive until the task ends.
                            using (Bitmap newBitmap = new Bitmap(bitmapData.GetPlaneWidth(0), bitmapData.GetPlaneHeight(0), bitmapData.GetPlaneStride(0), PixelFormat.Format32bppRgb, bitmapData.GetPlanePointer(0)))
                            {
                                if (_stop == false)
                                {
                                    UpdateBmpFishEyeControlEvent?.Invoke(this, new UpdateBmpFishEyeControlEventArgs(newBitmap));
                                }
                            }
                        });
                    }
                    using (var b = new Bitmap(plane0Width, plane0Height, plane0Stride, PixelFormat.Format32bppRgb, plane0Pointer))
                    {
                        processingTimes[1] = this.m_sw.ElapsedMilliseconds;
                        m_sw.Restart();

                        if (_stop == false)
                        {
                            UpdateBmpEvent?.Invoke(this, new UpdateBmpEventArgs(b, _fpsMeasure.Fps, decodingStatus, beforeProImgSize));
                        }

                        processingTimes[2] = this.m_sw.ElapsedMilliseconds;
                        m_sw.Restart();
                    }

                    // This wait has to finish before returning, because the caller disposes
                    // bitmapData right afterwards. After 1 second the delay is logged and the wait
                    // goes on without a limit.
                    if(task != null)
                    {
                        if (!task.Wait(1000))
                        {
                            WriteLog(Log.CommonLog.OutputType.Error, "ShowBitmapCore：Fisheye control image creation processing failed.");
                            task.Wait();
                        }
                    }

                    // Signalled only after both consumers have finished with the frame.
                    Common.SetAutoResetEvent();
                    processingTimes[3] = this.m_sw.ElapsedMilliseconds;
                    m_sw.Restart();

                    string msg = $"+++, 補正:{processingTimes[0]}, To Bitmap:{processingTimes[1]}, To ImageSource(描画):{processingTimes[2]}, 魚眼コントロール用画像作成待ち:{processingTimes[3]}, 再描画用データ作成待ち:{processingTimes[4]}";
                    System.Diagnostics.Trace.WriteLine(msg);
                }
            }

            _currentShownTime = bitmapData.DateTime;
        }

        private void WriteLog(Log.CommonLog.OutputType type, string message)
        {
            if (CommonLog != null)
            {
                CommonLog.WriteLog(type, message);
            }
        }

        /// <summary>
        /// Raises NetworkErrorEvent and the stream-error message only on the change from connected
        /// to disconnected; every error is logged.
        /// </summary>
        private void ShowNetworkErrorMessage(Exception ex)
        {
            var isConnection = _networkConnection;
            _networkConnection = false;
            if (isConnection)
            {
                NetworkErrorEvent?.Invoke(this, new NetworkErrorEventArgs());
                ShowMessageFunc?.Invoke(ErrorMessageManager.ShowMessageType.StreamError);
            }
            WriteLog(Log.CommonLog.OutputType.Error, $"ShowNetworkErrorMessage：{ex.Message}\n{ex.StackTrace}");
        }
    }
}
