/*
 * Checks start-up as the host performs it, using the real OptionSettings.xml and Log folder beside
 * the assembly that holds DewarpPluginDefinition. Each test rewrites or deletes the settings file,
 * calls Init, and then checks the static OptionSettingInstance, the log files and the plug-ins
 * handed over. The constructor and Dispose both remove the Log folder, and Dispose closes the
 * definition and writes the shipped settings text back, so every test starts from the same file on
 * disk. The remaining tests exercise the toolbar message, CommonLog and CheckAndCorrection
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelraDex.Client;
using TelraDex.Client.Log;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Xunit;

namespace TelraDex.Tests
{
    /// <summary>
    /// The start as the host does it: OptionSettings.xml beside TelraDex.dll, the log, the plug-ins handed over.
    /// </summary>
    public class StartTests : IDisposable
    {
        private static readonly string PluginFolder = Path.GetDirectoryName(typeof(DewarpPluginDefinition).Assembly.Location);
        private static readonly string SettingsPath = Path.Combine(PluginFolder, "OptionSettings.xml");
        private static readonly string LogFolder = Path.Combine(PluginFolder, "Log");
        /// <summary>
        /// xUnit builds a new instance for each test, so the shipped text is read before the test
        /// changes the file and restored in Dispose.
        /// </summary>
        private readonly string _shippedSettings = File.ReadAllText(SettingsPath);
        private readonly DewarpPluginDefinition _definition = new DewarpPluginDefinition();

        public StartTests()
        {
            // Removing old logs means the log assertions see only files written by this test.
            if (Directory.Exists(LogFolder))
            {
                Directory.Delete(LogFolder, true);
            }
        }

        public void Dispose()
        {
            _definition.Close();
            // The shipped text goes back after Close, so the next test reads the unmodified file.
            File.WriteAllText(SettingsPath, _shippedSettings);
            if (Directory.Exists(LogFolder))
            {
                Directory.Delete(LogFolder, true);
            }
        }

        [Fact]
        public void Init_CorrectsTheSettingsLogsAndHandsOverThePlugins()
        {
            // If the shipped file lacks either exact fragment, Replace changes nothing and the
            // assertions below fail. Otherwise projection 9 falls outside the 0–4 range named in
            // the expected warning, and the non-zero OutputLog makes Init write a log.
            File.WriteAllText(SettingsPath, _shippedSettings
                .Replace("<CameraProjection>1<", "<CameraProjection>9<")
                .Replace("<OutputLog>0<", "<OutputLog>1111<"));

            _definition.Init();

            Assert.Equal(1, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CameraProjection);
            _definition.Close();
            // Single fails when no log file was written or when the log spread over more than one
            // file.
            string log = File.ReadAllText(Directory.GetFiles(LogFolder).Single());
            // The line format is number, level, type letter, message; the ^ anchor requires the
            // warning to be the first line of the file.
            Assert.Matches(@"^\d+, 0, W, DewarpSettings argument value error\(0 - 4\)\. CameraProjection was specified as 9", log);
            // The literal \n shows that lines end with a bare line feed.
            Assert.Contains(", 0, I, CameraProjection use 1.\n", log);

            // The same definition is initialised again after Close, and this second Init must hand
            // over the plug-ins.
            _definition.Init();
            Assert.Equal(new[] { DewarpPluginDefinition.TelraDexViewItemPlugin }, _definition.ViewItemPlugins.Select(p => p.Id));
            // Titles come back in list order, and
            // ToolbarButton_SendsItsTypeFromTheWindowToTheViewItem relies on index 2 being
            // "Installation Style".
            Assert.Equal(new[] { "Dewarp Style", "Fisheye Control", "Installation Style", "Camera Setting" },
                _definition.ViewItemToolbarPlugins.Select(Title));
            Assert.Equal(new[] { DewarpPluginDefinition.ViewItemToolbarActivated }, _definition.PluginDefinedMessageIds);
            Assert.True(_definition.IncludeInExport);
            Assert.True(_definition.GenerateExportManager(new ExportParameters()).IncludePluginFilesInExport);
        }

        [Fact]
        public void Init_WithoutTheFileUsesTheDefaultsAndWritesNoLog()
        {
            File.Delete(SettingsPath);

            _definition.Init();

            Assert.Equal(1, DewarpPluginDefinition.OptionSettingInstance.Dewarp.CameraProjection);
            // With the file gone, OutputLog keeps its default "0", so either no Log folder exists
            // or it holds no file.
            Assert.Equal("0", DewarpPluginDefinition.OptionSettingInstance.System.OutputLog);
            Assert.Equal(330, DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveTime);
            Assert.False(Directory.Exists(LogFolder) && Directory.GetFiles(LogFolder).Any());
        }

        [Fact]
        public void Init_WithAnUnreadableFileStillStartsOnTheDefaults()
        {
            // The value "many" cannot be read as a number, yet MoveTime stays at the default 330
            // and Init still builds all four toolbar plug-ins.
            File.WriteAllText(SettingsPath, "<OptionSettings><Smooth><MoveTime>many</MoveTime></Smooth></OptionSettings>");

            _definition.Init();

            Assert.Equal(330, DewarpPluginDefinition.OptionSettingInstance.Smooth.MoveTime);
            Assert.Equal(4, _definition.ViewItemToolbarPlugins.Count);
        }

        [Fact]
        public void ToolbarButton_SendsItsTypeFromTheWindowToTheViewItem()
        {
            _definition.Init();
            Item window = new Item(new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.Window }, "Window");
            Item viewItem = new Item(new FQID { ObjectId = Guid.NewGuid(), ObjectIdString = "1" }, "1");
            var received = new List<Tuple<object, FQID, FQID>>();
            // The receiver records message data, destination and source for
            // ViewItemToolbarActivated only; it runs on the shared EnvironmentManager.Instance.
            object registration = EnvironmentManager.Instance.RegisterReceiver(
                (message, destination, source) => { received.Add(Tuple.Create(message.Data, destination, source)); return null; },
                new MessageIdFilter(DewarpPluginDefinition.ViewItemToolbarActivated));
            try
            {
                ViewItemToolbarPluginInstance button = _definition.ViewItemToolbarPlugins[2].GenerateViewItemToolbarPluginInstance();
                button.Init(viewItem, window);
                button.Activate();
                Assert.Equal("Installation Style", button.Tooltip);
            }
            finally
            {
                // Unregistering in finally keeps a failed assertion from leaving the receiver on
                // the shared instance for later tests.
                EnvironmentManager.Instance.UnRegisterReceiver(registration);
            }

            var activated = Assert.Single(received);
            Assert.Equal(DewarpPluginViewItemToolbarPlugin.ToolBarItemType.InstallationStyle, activated.Item1);
            // Assert.Same checks the exact FQID objects: the destination is the view item and the
            // source is the window passed to Init.
            Assert.Same(viewItem.FQID, activated.Item2);
            Assert.Same(window.FQID, activated.Item3);
        }

        [Fact]
        public void Log_WritesTheMaskedLinesAndSplitsIntoAtMostMaxFileCountFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TelraDexLog_" + Guid.NewGuid().ToString("N"));
            // With OutputLevel "101", the assertions below expect Error and Information lines to
            // be written and Warning lines to be dropped. Each file is limited to 400 bytes, and
            // at most three files are allowed.
            CommonLog log = new CommonLogBuilder { OutputLevel = "101", OutputDirectory = folder, MaxFileCount = 3, MaxFileLength = 400, WillOpen = true }.Build();
            try
            {
                Assert.True(log.WriteLog(2, CommonLog.OutputType.Error, "first"));
                // WriteLog returns true even when the level mask drops the message.
                Assert.True(log.WriteLog(2, CommonLog.OutputType.Warning, "masked out"));
                // The trailing newline is not doubled: lines[1] ends at "second" and lines[2] is
                // already the first x line.
                Assert.True(log.WriteLog(3, CommonLog.OutputType.Information, "second\n"));
                // The loop runs until the log closes itself. Each x line carries at least 50
                // characters plus its prefix, so 40 lines exceed 2000 bytes, far beyond the 3 ×
                // 400 = 1200 that three files hold.
                for (int i = 0; i < 40 && log.IsOpened; i++)
                {
                    log.WriteLog(1, CommonLog.OutputType.Error, new string('x', 50));
                }

                // Once the third file is full, the log closes instead of opening a fourth.
                Assert.False(log.IsOpened);
                string[] files = Directory.GetFiles(folder).OrderBy(f => f).ToArray();
                Assert.Equal(3, files.Length);
                // The 380–450 range allows each file to end somewhat short of or past 400 bytes,
                // since a file holds whole lines.
                Assert.All(files, f => Assert.InRange(new FileInfo(f).Length, 380, 450));
                string[] lines = File.ReadAllLines(files[0]);
                Assert.Matches(@"^\d+, 2, E, first$", lines[0]);
                Assert.Matches(@"^\d+, 3, I, second$", lines[1]);
                Assert.Matches(@"^\d+, 1, E, x{50}$", lines[2]);
            }
            finally
            {
                log.Close();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Settings_PutEachOutOfRangeValueBackToItsDefaultWithAWarning()
        {
            OptionSettings settings = new OptionSettings();
            // Exactly six components change below (CenterPosition.X, both AngleOfView values,
            // WheelZoomCoeff, MoveCount and WheelFocalLength), matching the six expected warnings.
            // CenterPosition.Y 3839 and OutputMode 1 are accepted unchanged.
            settings.Dewarp.CenterPosition = new System.Drawing.Point(-3, 3839);
            settings.Dewarp.AngleOfView = new System.Drawing.Point(44, 136);
            settings.Dewarp.WheelZoomCoeff = 2.01m;
            settings.Smooth.MoveCount = 9;
            settings.FishEye.WheelFocalLength = 0.24m;
            settings.Debug.OutputMode = 1;
            var lines = new List<Tuple<CommonLog.OutputType, string>>();

            // CheckAndCorrection reports through a (type, message) callback, so no log file is
            // involved here.
            settings.CheckAndCorrection((type, message) => lines.Add(Tuple.Create(type, message)));

            Assert.Equal(new System.Drawing.Point(-2, 3839), settings.Dewarp.CenterPosition);
            Assert.Equal(new System.Drawing.Point(90, 90), settings.Dewarp.AngleOfView);
            Assert.Equal(1.10m, settings.Dewarp.WheelZoomCoeff);
            Assert.Equal(10, settings.Smooth.MoveCount);
            Assert.Equal(0.75m, settings.FishEye.WheelFocalLength);
            Assert.Equal(1, settings.Debug.OutputMode);
            Assert.Equal(6, lines.Count(l => l.Item1 == CommonLog.OutputType.Warning));
            Assert.Equal(13, lines.Count(l => l.Item1 == CommonLog.OutputType.Information));
        }

        private static string Title(ViewItemToolbarPlugin plugin)
        {
            ViewItemToolbarPluginInstance button = plugin.GenerateViewItemToolbarPluginInstance();
            // Init with null item and window is enough to read the title.
            button.Init(null, null);
            return button.Title;
        }
    }
}
