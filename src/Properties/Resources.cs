using System.Drawing;
using System.IO;

namespace TelraDex.Properties
{
    /// <summary>
    /// The toolbar icons embedded in TelraDex.dll (the art is missing: each is a blank placeholder).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap camera_group_unselected_normal_mouseover => GetBitmap("camera_group_unselected_normal_mouseover");

        internal static Bitmap bk_t_fisheye_normal_mouseover => GetBitmap("bk_t_fisheye_normal_mouseover");

        internal static Bitmap t_camera_05unselected_normal_mouseover => GetBitmap("t_camera_05unselected_normal_mouseover");

        internal static Bitmap t_camera_offline_b_normal_mouseover => GetBitmap("t_camera_offline_b_normal_mouseover");

        /// <summary>
        /// A new copy of the embedded image, which the caller may dispose
        /// </summary>
        private static Bitmap GetBitmap(string name)
        {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("TelraDex.Resources." + name + ".png"))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
