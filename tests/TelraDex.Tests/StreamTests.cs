/*
 * Runs LiveController and PlayController on the single configured camera, whose images are read
 * from Lobby.png, a 240×200 fisheye picture, and passes each frame through DewarpJoin.Convert. The
 * controllers raise events on their own threads. The handlers feed thread-safe collections and a
 * semaphore, and the test thread takes from them with a TIMEOUT wait. Each test ends by deleting
 * or corrupting the picture and checking that exactly one network error and one StreamError
 * message result.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using TelraDex.Client;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace TelraDex.Tests
{
    /// <summary>
    /// Live view and playback of a camera of the MIP SDK stand-in, dewarped as the view item joins the engine.
    /// </summary>
    public class StreamTests : IDisposable
    {
        /// <summary>
        /// Milliseconds allowed for every wait on the controllers' threads.
        /// </summary>
        private const int TIMEOUT = 10000;
        private readonly CameraFolder _cameras = new CameraFolder();
        private readonly Fisheye _fisheye = new Fisheye(240, 200);
        private readonly string _cameraPath;
        private readonly DewarpJoin _join = new DewarpJoin();
        /// <summary>
        /// Each entry pairs the shown bitmap's size with the original frame size.
        /// </summary>
        private readonly BlockingCollection<Tuple<Size, Size>> _frames = new BlockingCollection<Tuple<Size, Size>>();
        private readonly BlockingCollection<ErrorMessageManager.ShowMessageType> _messages = new BlockingCollection<ErrorMessageManager.ShowMessageType>();
        /// <summary>
        /// Counts NetworkErrorEvent raises; it starts at zero, so Wait blocks until an error
        /// arrives.
        /// </summary>
        private readonly SemaphoreSlim _networkErrors = new SemaphoreSlim(0);
        private bool _fisheyeControlImageMade;

        public StreamTests()
        {
            // The picture is saved before any session opens, so the camera has an image from its
            // first frame.
            _cameraPath = Path.Combine(_cameras.Path, "Lobby.png");
            _fisheye.Save(_cameraPath);
        }

        public void Dispose()
        {
            _cameras.Dispose();
            _fisheye.Dispose();
        }

        private void OnFrame(object sender, UpdateBmpEventArgs e)
        {
            // This handler runs on a controller thread; BlockingCollection lets the test thread
            // take the sizes safely.
            _frames.Add(Tuple.Create(e.Bmp.Size, e.OriginalSize));
        }

        /// <summary>A fisheye control handler that takes longer than the controllers' one-second wait.</summary>
        private void SlowFisheyeControlImage(object sender, UpdateBmpFishEyeControlEventArgs e)
        {
            Thread.Sleep(1500);
            _fisheyeControlImageMade = true;
        }

        private Tuple<Size, Size> NextFrame()
        {
            Assert.True(_frames.TryTake(out Tuple<Size, Size> frame, TIMEOUT), "no frame");
            return frame;
        }

        private void AssertStreamLostOnce()
        {
            // The first two waits need one error and one StreamError message. The 500 ms wait and
            // the empty check then require that no second error or other message followed.
            Assert.True(_networkErrors.Wait(TIMEOUT), "no network error");
            Assert.True(_messages.TryTake(out ErrorMessageManager.ShowMessageType message, TIMEOUT));
            Assert.Equal(ErrorMessageManager.ShowMessageType.StreamError, message);
            Assert.False(_networkErrors.Wait(500));
            Assert.Empty(_messages);
        }

        [Fact]
        public void Live_DewarpsEachFrameRedrawsTheLastAndReportsALostStreamOnce()
        {
            Item camera = Configuration.Instance.GetItems().Single();
            LiveController live = new LiveController { ImageProcessingFunc = _join.Convert, ShowMessageFunc = (type, action, title, text) => _messages.Add(type) };
            var raw = new BlockingCollection<Size>();
            live.UpdateBmpEvent += OnFrame;
            // The fisheye control event carries the undewarped 240×200 image, while UpdateBmpEvent
            // carries the 200×200 result.
            live.UpdateBmpFishEyeControlEvent += (sender, e) => raw.Add(e.Bmp.Size);
            live.NetworkErrorEvent += (sender, e) => _networkErrors.Release();
            live.OpenSession(camera);
            try
            {
                Assert.Equal(Tuple.Create(new Size(200, 200), new Size(240, 200)), NextFrame());
                Assert.True(raw.TryTake(out Size rawSize, TIMEOUT));
                Assert.Equal(new Size(240, 200), rawSize);

                live.Suspend();
                int late = 0;
                // Frames already under way may still arrive after Suspend, but a third one within
                // 500 ms fails. The loop ends after 500 ms pass with no frame.
                while (_frames.TryTake(out _, 500))
                {
                    Assert.True(++late < 3, "frames go on after Suspend");
                }
                // a slow fisheye control image: showing ends only once that image is made
                live.UpdateBmpFishEyeControlEvent += SlowFisheyeControlImage;
                // The reset makes WaitOne wait for the end of this Redraw rather than for an
                // earlier signal.
                Common.UpdateImageEndEvent.Reset();
                live.Redraw();
                // While suspended, Redraw shows the last frame again with the same sizes.
                Assert.Equal(Tuple.Create(new Size(200, 200), new Size(240, 200)), NextFrame());
                Assert.True(Common.UpdateImageEndEvent.WaitOne(TIMEOUT));
                Assert.True(_fisheyeControlImageMade, "showing ended before the fisheye control image was made");
                live.UpdateBmpFishEyeControlEvent -= SlowFisheyeControlImage;

                File.Delete(_cameraPath);
                AssertStreamLostOnce();
                // After the loss, CheckNetworkConnection reports false.
                Assert.False(live.CheckNetworkConnection());
            }
            finally
            {
                live.CloseSession();
            }
        }

        [Fact]
        public void Playback_FollowsTimeAndCommandsAndReportsAnUnreadableImage()
        {
            DateTime begin = DateTime.UtcNow.AddMinutes(-10);
            // Removing the ticks past the last whole second truncates begin: 3.7 s past a minute
            // becomes 3 s. The shown times below then fall exactly on begin plus whole seconds.
            begin = begin.AddTicks(-(begin.Ticks % TimeSpan.TicksPerSecond));
            File.SetLastWriteTimeUtc(_cameraPath, begin);
            Item camera = Configuration.Instance.GetItems().Single();
            var shown = new BlockingCollection<DateTime>();
            var gotos = new BlockingCollection<DateTime>();
            // One receiver records each shown playback time and the other records Goto times; both
            // stay registered until the finally block.
            object[] registrations =
            {
                EnvironmentManager.Instance.RegisterReceiver((message, destination, source) =>
                {
                    shown.Add(((PlaybackTimeInformationData)message.Data).CurrentTime);
                    return null;
                }, new MessageIdFilter("SmartClient.PlaybackDeviceInformation")),
                EnvironmentManager.Instance.RegisterReceiver((message, destination, source) =>
                {
                    PlaybackCommandData command = (PlaybackCommandData)message.Data;
                    Assert.Equal("Goto", command.Command);
                    gotos.Add(command.DateTime);
                    return null;
                }, new MessageIdFilter("SmartClient.PlaybackCommand")),
            };
            PlayController play = new PlayController { ParentSelected = true, ImageProcessingFunc = _join.Convert, ShowMessageFunc = (type, action, title, text) => _messages.Add(type) };
            play.UpdateBmpEvent += OnFrame;
            play.NetworkErrorEvent += (sender, e) => _networkErrors.Release();
            play.OpenSession(camera);
            try
            {
                Func<BlockingCollection<DateTime>, DateTime> next = times =>
                {
                    Assert.True(times.TryTake(out DateTime time, TIMEOUT));
                    return time;
                };

                // it opens at the present: the recording's last frame
                Assert.InRange(next(shown), begin.AddSeconds(599), begin.AddSeconds(660));
                Assert.Equal(Tuple.Create(new Size(200, 200), new Size(240, 200)), NextFrame());

                // A request between frames shows the whole-second frame before it: 5.5 s shows
                // begin + 5.
                play.UpdateRequest(begin.AddSeconds(5.5));
                Assert.Equal(begin.AddSeconds(5), next(shown));

                // Begin goes to 0, Next to 1 and 2, and Previous back to 1. Each step must show
                // that time and send a Goto for it. Waiting for NextCommand to return to None
                // keeps the commands from overlapping.
                foreach (var step in new[] { Tuple.Create("Begin", 0), Tuple.Create("Next", 1), Tuple.Create("Next", 2), Tuple.Create("Previous", 1) })
                {
                    play.PlaybackCommand(new PlaybackCommandData { Command = step.Item1 });
                    Assert.Equal(begin.AddSeconds(step.Item2), next(shown));
                    Assert.Equal(begin.AddSeconds(step.Item2), next(gotos));
                    Assert.True(SpinWait.SpinUntil(() => play.NextCommand == PlayController.MyPlayCommand.None, TIMEOUT));
                }

                // a slow fisheye control image: the frame is let go only once that image is made
                play.UpdateBmpFishEyeControlEvent += SlowFisheyeControlImage;
                play.PlaybackCommand(new PlaybackCommandData { Command = "Next" });
                Assert.Equal(begin.AddSeconds(2), next(shown));
                Assert.Equal(begin.AddSeconds(2), next(gotos));
                // The check comes right after the shown time and the Goto, so the slow handler
                // must already have finished.
                Assert.True(_fisheyeControlImageMade, "the frame went before its fisheye control image was made");
                play.UpdateBmpFishEyeControlEvent -= SlowFisheyeControlImage;

                // Mode is read straight after each command, so every command must set it before
                // PlaybackCommand returns.
                Assert.Equal(new[] { "Forward", "Reverse", "Stop" }, new[] { "PlayForward", "PlayReverse", "PlayStop" }.Select(command =>
                {
                    play.PlaybackCommand(new PlaybackCommandData { Command = command });
                    return play.Mode;
                }));

                // a frame whose showing throws: the next request is shown all the same
                bool throwOnce = true;
                // OnFrame was added earlier and runs first, so NextFrame still receives the frame
                // that this handler then throws on.
                play.UpdateBmpEvent += (sender, e) =>
                {
                    if (throwOnce)
                    {
                        throwOnce = false;
                        throw new InvalidOperationException("frame handler");
                    }
                };
                play.UpdateRequest(begin.AddSeconds(7.5));
                Assert.Equal(begin.AddSeconds(7), next(shown));
                NextFrame();
                // The throw is reported as MIPSDKError, and the request at 8.5 s is still shown
                // afterwards.
                Assert.True(_messages.TryTake(out ErrorMessageManager.ShowMessageType sdkError, TIMEOUT));
                Assert.Equal(ErrorMessageManager.ShowMessageType.MIPSDKError, sdkError);
                play.UpdateRequest(begin.AddSeconds(8.5));
                Assert.Equal(begin.AddSeconds(8), next(shown));
                NextFrame();

                // The file stays present but cannot be read as an image, and the next request must
                // report the loss once.
                File.WriteAllText(_cameraPath, "not an image");
                play.UpdateRequest(begin.AddSeconds(3));
                AssertStreamLostOnce();
                Assert.False(play.CheckNetworkConnection());
            }
            finally
            {
                play.Stop = true;
                play.CloseSession();
                // Both receivers are removed even when an assertion failed.
                foreach (object registration in registrations)
                {
                    EnvironmentManager.Instance.UnRegisterReceiver(registration);
                }
            }
        }
    }
}
