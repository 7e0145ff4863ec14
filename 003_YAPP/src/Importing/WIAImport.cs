/*
 * Returns one System.Drawing image captured by a new CaptureController from the ImageImport
 * library.
 */
using ImageImport;

namespace YAPP.Importing
{
    class WIAImport
    {
        public static void ListDevices()
        {
        }

        public static System.Drawing.Image WPDSnapImage()
        {
            CaptureController controller = new CaptureController();
            return controller.GetImage();
   
        }
    }
}
