/*
 * Acts as the plug-in's entry object: the host creates it, calls Init, reads its Id, Name and
 * plug-in lists, may ask it for an export manager, and finally calls Close. Init loads
 * OptionSettings.xml from the DLL's folder, falling back to defaults, then opens a log in a Log
 * subfolder bounded by file count and length. Only once the log exists does it record any read
 * error and let the settings correct themselves through it. The settings and log are public
 * statics so the rest of the plug-in can reach them, and they hold defaults and a closed log until
 * Init replaces them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using TelraDex.Client;
using TelraDex.Client.Log;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace TelraDex
{
    /// <summary>
    /// The plug-in's start: the Smart Client creates it from TelraDex.dll, which plugin.def names,
    /// and gets the view item plug-in and the toolbar buttons from it.
    /// </summary>
    public class DewarpPluginDefinition : PluginDefinition
    {
        #region Public variables

        public static Guid TelraDexPluginId = new Guid("b6f3c1e2-7a4d-4e8b-9c2f-5d1a3e7b9f01");
        public static Guid TelraDexViewItemPlugin = new Guid("b6f3c1e2-7a4d-4e8b-9c2f-5d1a3e7b9f02");
        public static Guid TelraDexViewItemToolbarPluginId = new Guid("b6f3c1e2-7a4d-4e8b-9c2f-5d1a3e7b9f03");

        /// <summary>Sent by a toolbar button to its view item, with the button's ToolBarItemType</summary>
        public static string ViewItemToolbarActivated = "TelraDex.ViewItemToolbarActivated";

        /// <summary>
        /// Read once when the class is first used; each Resources property access builds a new
        /// Bitmap, so this one image is shared by everything that reads the field.
        /// </summary>
        public static Image TreeNodeImage = Properties.Resources.bk_t_fisheye_normal_mouseover;

        /// <summary>The settings: the defaults until Init reads OptionSettings.xml</summary>
        public static OptionSettings OptionSettingInstance = new OptionSettings();

        /// <summary>The log, closed until Init opens it</summary>
        public static CommonLog CommonLogInstance = new CommonLog();

        #endregion Public variables

        #region Private variables

        private const string OPTION_SETTINGS_FILE = "OptionSettings.xml";
        private const int LOG_MAX_FILE_COUNT = 10;
        /// <summary>
        /// Evaluates to 10,485,760 and is passed as the log's MaxFileLength, alongside at most ten
        /// files.
        /// </summary>
        private const long LOG_MAX_FILE_LENGTH = 10 * 1024 * 1024;

        private readonly List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
        private readonly List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin>();

        #endregion Private variables

        #region Public methods

        /// <summary>
        /// Reads the settings beside TelraDex.dll, opens the log, corrects the settings and creates the plug-ins.
        /// </summary>
        public override void Init()
        {
            // Assembly.Location gives the loaded DLL's path, so the settings and the log sit
            // beside TelraDex.dll wherever the host loaded it from.
            string folder = Path.GetDirectoryName(typeof(DewarpPluginDefinition).Assembly.Location);
            string path = Path.Combine(folder, OPTION_SETTINGS_FILE);
            OptionSettings settings = new OptionSettings();
            string readError = null;
            // A missing file is not an error: the defaults of the new OptionSettings are used and
            // nothing is logged.
            if (File.Exists(path))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        // XmlSerializer reports malformed XML or values that don't convert as
                        // InvalidOperationException, which the filter below catches.
                        settings = (OptionSettings)new XmlSerializer(typeof(OptionSettings)).Deserialize(stream);
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is IOException || e is UnauthorizedAccessException)
                {
                    // The error can't be logged yet because the log opens only below, so the
                    // message is kept for later; exception types outside the filter are not caught
                    // and end Init.
                    readError = string.Format("{0} can't be read, defaults used: {1}", path, e.Message);
                }
            }
            // Published before correction, and settings is the same object, so any change
            // CheckAndCorrection makes is also seen through OptionSettingInstance.
            OptionSettingInstance = settings;

            // The output level comes from the settings just read, which is why the log can be
            // built only after them.
            CommonLogInstance = new CommonLogBuilder
            {
                OutputLevel = settings.System.OutputLog,
                OutputDirectory = Path.Combine(folder, "Log"),
                MaxFileCount = LOG_MAX_FILE_COUNT,
                MaxFileLength = LOG_MAX_FILE_LENGTH,
                WillOpen = true
            }.Build();
            if (readError != null)
            {
                CommonLogInstance.WriteLog(0, CommonLog.OutputType.Error, readError);
            }
            // Runs after the log opens so that each message the correction reports is written with
            // the OutputType it passes.
            settings.CheckAndCorrection((type, message) => CommonLogInstance.WriteLog(0, type, message));

            _viewItemPlugins.Add(new DewarpPluginViewItemPlugin());
            // One toolbar plug-in per enum value, with None skipped; a new ToolBarItemType value
            // adds a button without any change here.
            foreach (DewarpPluginViewItemToolbarPlugin.ToolBarItemType type in Enum.GetValues(typeof(DewarpPluginViewItemToolbarPlugin.ToolBarItemType)))
            {
                if (type != DewarpPluginViewItemToolbarPlugin.ToolBarItemType.None)
                {
                    _viewItemToolbarPlugins.Add(new DewarpPluginViewItemToolbarPlugin(type));
                }
            }
        }

        /// <summary>
        /// Empties the plug-in lists and closes the log.
        /// </summary>
        public override void Close()
        {
            // The lists are cleared rather than replaced, so a second Init after Close starts from
            // empty instead of adding duplicates.
            _viewItemPlugins.Clear();
            _viewItemToolbarPlugins.Clear();
            // The closed log stays in CommonLogInstance until the next Init builds a new one.
            CommonLogInstance.Close();
        }

        public override ExportManager GenerateExportManager(ExportParameters exportParameters)
        {
            return new DewarpPluginExportManager(exportParameters);
        }

        #endregion Public methods

        #region Public properties

        public override Guid Id => TelraDexPluginId;

        public override string Name => "TelraDex";

        /// <summary>
        /// The same list objects on every read, so callers see exactly what Init added and Close
        /// removed.
        /// </summary>
        public override List<ViewItemPlugin> ViewItemPlugins => _viewItemPlugins;

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => _viewItemToolbarPlugins;

        /// <summary>
        /// A new list on each read, holding the single message id that the toolbar buttons send.
        /// </summary>
        public override List<string> PluginDefinedMessageIds => new List<string> { ViewItemToolbarActivated };

        public override bool IncludeInExport => true;

        #endregion Public properties
    }
}
