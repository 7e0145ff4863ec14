/*
 * Holds page settings and turns a zoom choice into the percentage that fits the layers canvas onto
 * a page of the given size; GetZoom turns that text into a scale factor.
 */
using System;

namespace YAPP.Framework
{
    class PageLayout
    {

        public bool Portrait = true;
        public bool Centre = true;
        public string Zoom = "Page";
        public string PrinterName;

        #region Public Methods

        public static string CalculateZoom(double pwidth, double pheight, LayersCanvas lc, string SelectedZoomText, bool portrait)
        {
            double newXZoom = 100.0 * pwidth / (lc).Width;
            double newYZoom = 100.0 * pheight / (lc).Height;
            // In landscape the canvas width and height swap roles against the page.
            if (!portrait)
            {
                newXZoom = 100.0 * pwidth / (lc).Height;
                newYZoom = 100.0 * pheight / (lc).Width;
            }

            if (SelectedZoomText == "Page")
            {
                // Page takes the smaller factor so both sides fit: a 1600 x 800 canvas on an 800 x
                // 600 portrait page gives 50 and 75, so 50.
                if (newXZoom > newYZoom)
                    return newYZoom.ToString();

                else
                    return newXZoom.ToString();
            }
            else if (SelectedZoomText == "Width")
                return newXZoom.ToString();
            else if (SelectedZoomText == "Height")
                return newYZoom.ToString();
            else
                return SelectedZoomText;
        }

        public static double GetZoom(double pwidth, double pheight, LayersCanvas lc, string SelectedZoomText, bool portrait)
        {

            double result;
            string zoomText = CalculateZoom(pwidth, pheight, lc, SelectedZoomText, portrait);
            // Other choices pass through unchanged, so "150%" becomes 1.5, and text that does not
            // parse becomes NaN.
            if (!double.TryParse(zoomText.Replace("%", ""), out result))
                return Double.NaN;

            result = result / 100.0;


            return result;
        }

        #endregion

    }

}
