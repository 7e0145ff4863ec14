/*
 * Extension methods that turn WPF colours and points into their GDI+ counterparts, keeping all
 * four colour channels and narrowing point coordinates from double.
 */
namespace YAPP.Framework
{
    /// <summary>
    /// WPF to GDI+ conversions used by GDIImage.
    /// </summary>
    internal static class GdiExtensions
    {
        public static System.Drawing.Color AsGdiColor(this System.Windows.Media.Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static System.Drawing.PointF AsGdiPointF(this System.Windows.Point p)
        {
            return new System.Drawing.PointF((float)p.X, (float)p.Y);
        }

        public static System.Drawing.Point AsGdiPoint(this System.Windows.Point p)
        {
            // The int cast truncates toward zero, so (2.9, -2.9) becomes (2, -2).
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }
    }
}
