using System.Drawing;

namespace HMI.Controls
{
    /// <summary>
    /// Helper class to handle high DPI (= large zoom factor in windows) on devices.
    /// </summary>
    internal static class DpiHelper
    {
        static readonly float relativeDpi;
        static DpiHelper()
        {
            // Measured once, when the class is first used. 96 DPI gives 1.0 and 144 DPI gives 1.5.
            // Later DPI changes are not picked up.
            using (var img = new System.Drawing.Bitmap(1, 1))
            using (var g = Graphics.FromImage(img))
                relativeDpi = g.DpiX / 96f;
        }

        public static float RelativeDPI => relativeDpi;

        /// <summary>
        /// Rescales an image for high DPI (= large zoom factor in windows) on devices.
        /// </summary>
        /// <param name="factor">if no factor specified, uses DpiHelper.RelativeDPI</param>
        public static Bitmap ScaleImage(Image image, float? factor = null) => new Bitmap(image, Rescale(image.Size, factor));
        /// <summary>
        /// Rescales a value for high DPI (= large zoom factor in windows) on devices.
        /// </summary>
        /// <param name="factor">if no factor specified, uses DpiHelper.RelativeDPI</param>
        public static int Rescale(this int size, float? factor = null) => (int)((factor ?? relativeDpi) * size);
        /// <summary>
        /// Rescales a Size for high DPI (= large zoom factor in windows) on devices.
        /// </summary>
        /// <param name="factor">if no factor specified, uses DpiHelper.RelativeDPI</param>
        public static Size Rescale(this Size val, float? factor = null) => new Size(Rescale(val.Width, factor), Rescale(val.Height, factor));
    }
}
