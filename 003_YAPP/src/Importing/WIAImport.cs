using ImageImport;

namespace YAPP.Importing
{
    class WIAImport
    {
        public static void ListDevices()
        {
        }

        /// <summary>
        /// Returns a System.Drawing image, not a WPF bitmap, so WPF code has to convert it.
        /// </summary>
        public static System.Drawing.Image WPDSnapImage()
        {
            ImageImport.CaptureController cc = new ImageImport.CaptureController();
            return cc.GetImage();
   
        }
    }
}
