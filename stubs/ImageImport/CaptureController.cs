// Stand-in for the scanner/camera capture library: "acquires" the image file named by YAPP_SCAN_IMAGE.
using System;
using System.Drawing;
using System.IO;

namespace ImageImport
{
    public class CaptureController
    {
        public const string VARIABLE = "YAPP_SCAN_IMAGE";

        /// <summary>
        /// Returns a copy of the image, so the file is not kept locked. Throws when the variable is
        /// unset or the file is missing or unreadable.
        /// </summary>
        public Image GetImage()
        {
            string path = Environment.GetEnvironmentVariable(VARIABLE);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException(VARIABLE + " is not set.");
            if (!File.Exists(path))
                throw new FileNotFoundException("No image to acquire.", path);
            using (var image = Image.FromFile(path))
                return new Bitmap(image);
        }
    }
}
