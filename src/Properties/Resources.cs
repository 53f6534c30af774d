using System.Drawing;

namespace NorroRa.Properties
{
    /// <summary>
    /// The images embedded in the assembly; each call returns a new image.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap NorroRa_16x16
        {
            get { return GetBitmap("NorroRa_16x16"); }
        }

        internal static Bitmap NorroRa_properties_icon
        {
            get { return GetBitmap("NorroRa_properties_icon"); }
        }

        private static Bitmap GetBitmap(string name)
        {
            // The copy keeps no hold on the resource stream, which is closed here.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("NorroRa.Resources." + name + ".png"))
            using (var image = new Bitmap(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
