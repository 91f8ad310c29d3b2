/*
 * Extension methods that map the plugin's enum values to fixed English display labels, one-letter
 * log level codes and toolbar icons taken from the project resources. Each text method is a switch
 * with a default branch, so a value outside the listed cases yields "undefined" instead of
 * throwing, while the icon method has no default and yields null.
 */
using TelraDex.Client.Log;

namespace TelraDex.Client
{
    internal static class EnumEx
    {
        /// <summary>
        /// Enum値を文字列に変換する
        /// </summary>
        /// <param name="value">変換するEnum</param>
        /// <returns>変換された文字列</returns>
        public static string ToStringFromEnum(this Common.FishEyeDecodeMode value)
        {

            // The empty starting value is never returned: every path through the switch, the
            // default included, assigns retVal.
            string retVal = string.Empty;
            switch (value)
            {
                case Common.FishEyeDecodeMode.FishEye:
                    retVal = "Fisheye";
                    break;
                // Only Crop1PTZ_A maps to this label; any value not listed in this switch, such as
                // an int cast to the enum, falls to the default and shows "undefined".
                case Common.FishEyeDecodeMode.Crop1PTZ_A:
                    retVal = "1 Screen";
                    break;
                case Common.FishEyeDecodeMode.Crop4PTZ:
                    retVal = "4 Screen";
                    break;
                case Common.FishEyeDecodeMode.Panorama:
                    retVal = "Panorama";
                    break;
                case Common.FishEyeDecodeMode.WPanorama:
                    // The label for WPanorama differs from the member name, so a text search for
                    // WPanorama will not find this display string.
                    retVal = "Double Panorama";
                    break;
                default:
                    retVal = "undefined";
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Enum値を文字列に変換する
        /// </summary>
        /// <param name="value">変換するEnum</param>
        /// <returns>変換された文字列</returns>
        public static string ToStringFromEnum(this Common.InstallationStyle value)
        {

            string retVal = string.Empty;
            switch (value)
            {
                case Common.InstallationStyle.Ceiling:
                    retVal = "Ceiling";
                    break;
                case Common.InstallationStyle.Wall:
                    retVal = "Wall";
                    break;
                case Common.InstallationStyle.Desktop:
                    retVal = "Desktop";
                    break;
                // Any value other than these three returns "undefined", the same marker the other
                // text methods use.
                default:
                    retVal = "undefined";
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Enum値を文字列に変換する
        /// </summary>
        /// <param name="value">変換するEnum</param>
        /// <returns>変換された文字列</returns>
        public static string ToStringFromEnum(this CommonLog.OutputType value)
        {
            string retVal = string.Empty;
            switch (value)
            {
                // Levels become one letter each; an unlisted level returns the longer "undefined",
                // so callers cannot assume a single character comes back.
                case CommonLog.OutputType.Error:
                    retVal = "E";
                    break;
                case CommonLog.OutputType.Warning:
                    retVal = "W";
                    break;
                case CommonLog.OutputType.Debug:
                    retVal = "D";
                    break;
                case CommonLog.OutputType.Information:
                    retVal = "I";
                    break;
                default:
                    retVal = "undefined";
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Enum値を文字列に変換する
        /// </summary>
        /// <param name="value">変換するEnum</param>
        /// <returns>変換された文字列</returns>
        public static string ToStringFromEnum(this DewarpPluginViewItemToolbarPlugin.ToolBarItemType value)
        {
            string retVal = string.Empty;
            switch (value)
            {
                // These labels pair with ToIconFromEnum below; a new toolbar item type needs a
                // case in both switches, or it gets "undefined" text and a null icon.
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.DewarpStyle:
                    retVal = "Dewarp Style";
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.FisheyeControl:
                    retVal = "Fisheye Control";
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.InstallationStyle:
                    retVal = "Installation Style";
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.CameraSetting:
                    retVal = "Camera Setting";
                    break;
                default:
                    retVal = "undefined";
                    break;
            }
            return retVal;
        }
        /// <summary>
        /// Enum値をアイコン(Image)に変換する
        /// </summary>
        /// <param name="value">変換するEnum</param>
        /// <returns>変換されたアイコン(Image)</returns>
        public static System.Drawing.Image ToIconFromEnum(this DewarpPluginViewItemToolbarPlugin.ToolBarItemType value)
        {
            // null stays the result when no case matches, since this switch has no default branch.
            System.Drawing.Image retVal = null;

            switch (value)
            {
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.DewarpStyle:
                    // Each case returns the image exposed by the named resource property; the
                    // picture itself is defined in the project resources, not here.
                    retVal = Properties.Resources.camera_group_unselected_normal_mouseover;
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.FisheyeControl:
                    retVal = Properties.Resources.bk_t_fisheye_normal_mouseover;
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.InstallationStyle:
                    retVal = Properties.Resources.t_camera_05unselected_normal_mouseover;
                    break;
                case DewarpPluginViewItemToolbarPlugin.ToolBarItemType.CameraSetting:
                    retVal = Properties.Resources.t_camera_offline_b_normal_mouseover;
                    break;
            }
            return retVal;
        }
    }
}
