using System;
using System.Linq;
using AForge.Imaging;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using AForge.Imaging.Filters;
using YAPPAddinCore;
using System.Windows.Interop;
using System.Windows;
using System.Reflection;
using log4net;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

#pragma warning disable 1587
/// <summary>
/// This is a rough and ready first attempt to get filtering into WPF.
/// This first step converts bitmaps, bad, as it generates garbage, better would be to 
/// use writable bitmaps and lock them. but writable bitmaps cannot represent a lot of formats
/// and then the bitmap has to be read to find the correct format, which all means there is 1 
/// conversion comversino anyway.
/// So my approach is to always generate a writable bitmap so I can lock it. The garbage collection might be a bit much...
/// Secondly the results need to be reconverted into a bitmaps for easy reuse before being passed to the image container - double conversion
/// This should do for now, but I need a better more managable mechanism
/// The best would be to read in code a fixed format, and then create a filter that would attempt to convert and filter based on this format, only falling
/// back in extreme cases to other formats.
/// </summary>
#pragma warning restore 1587
namespace YAPP.TransformObjects
{
    /// <summary>
    /// Static helpers that run AForge filters on WPF images. A WriteableBitmap back buffer is
    /// wrapped in a System.Drawing Bitmap or an UnmanagedImage, so the wrapping itself copies no
    /// pixels.
    /// </summary>
    public class WPFUnmanagedImage
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Apply a filter to an image, before applying the filter, there is a preconversion to get the correct format. That means there is potentially
        /// two image buffers created
        ///      1. Apply filter to the source - image that will be locked, this is so we can process unformatted images and convert before applying filters
        ///         with better support for the different pixel formats
        ///      2. Apply final filter and apply as a backing buffer to a 32bpp writable bitmap - pregnores the format of the image, as most filters
        ///         work as 32 b/ppArgb anyway. and writable bitmaps only handle a few pixel definitions
        /// </summary>
        public static BitmapFrame ApplyFilter(IFilter filter, IFilter prefilter, BitmapSource bmf) 
        {
            // Without a prefilter this is the single-filter path.
            if (prefilter == null)
            {
                return ApplyFilter(filter, bmf);
            }
            DateTime start = DateTime.Now;
            WriteableBitmap writebit = null;

            try
            {
                StatusMessage.Publish(StatusMessage.eMessageType.StartProgress, "Started " + filter.GetType().Name);
                PixelFormat newformat;
                //first convert the format for input - output from the first filter being a required format for remaining filters
                ConvertIfNeeded(prefilter, bmf, out newformat, out writebit);

                //lock this as we need to always be using 32bpp for all this operations, and output must be for that too
                writebit.Lock();
                // bufferBitmap reads writebit's back buffer directly, so it is only valid while writebit
                // is locked and alive.
                using (Bitmap bufferBitmap = new Bitmap(writebit.PixelWidth, writebit.PixelHeight, writebit.BackBufferStride, newformat, writebit.BackBuffer))
                {
                    // prefilter.Apply returns a new Bitmap and leaves the buffer unchanged. pre is
                    // disposed once filter's result has been copied into a BitmapSource.
                    using (System.Drawing.Bitmap pre = prefilter.Apply(bufferBitmap))
                    {
                        //this will also create a new image, blerg, I should find a way of converting these too
                        BitmapSource rtn = ApplyAndCreate(filter, pre);
                        writebit.Unlock();

                        //keep BitmapFrame definition to maintain compatibility with AForge filters
                        return BitmapFrame.Create(rtn);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("problem applying filter", ex);
                StatusMessage.Publish(StatusMessage.eMessageType.ShowError, "Error in " + filter.GetType().Name + " >>> " + ex.Message);
            }
            finally 
            {
                // Runs on success and on failure. Freezing blocks further writes, and the forced
                // collection reclaims the large buffers each call allocates.
                if (writebit != null)
                {
                    if (writebit.CanFreeze)
                    {
                        writebit.Freeze();
                    }
                    writebit = null;
                    System.GC.Collect();
                }

                // Always published, with elapsed milliseconds, e.g. "Completed OilPainting : 840".
                StatusMessage.Publish(StatusMessage.eMessageType.StopProgress, "Completed " + filter.GetType().Name + " : " + (int)(DateTime.Now - start).TotalMilliseconds);
            }
            
            // Null means the filter failed. The error has already been logged and shown.
            return null;
        }

        private static BitmapFrame ApplyFilter(IFilter filter, BitmapSource bmf) 
        {
            // A null filter returns null without publishing any status.
            if (filter == null) return null;

            DateTime start = DateTime.Now;
            WriteableBitmap writebit = null;
            try
            {
                StatusMessage.Publish(StatusMessage.eMessageType.StartProgress, "Started " + filter.GetType().Name);
                PixelFormat newformat;
                //first convert the format for input - output from the first filter being a required format for remaining filters
                ConvertIfNeeded(filter, bmf, out newformat, out writebit);

                //lock this as we need to always be using 32bpp for all this operations, and output must be for that too
                writebit.Lock();

                //special case to handle the IInPlaceFilter interfaces where the source must eq the destination. Otherwise the filter is not unique
                IInPlaceFilter infilt = filter as IInPlaceFilter;

                UnmanagedImage UMI;
                // An in-place filter changes writebit's own pixels through UMI. The returned frame
                // is built from writebit, with no second image.
                if (infilt != null)
                {
                    //first convert to a UnmanagedImage
                    UMI = new UnmanagedImage(writebit.BackBuffer, writebit.PixelWidth, writebit.PixelHeight, writebit.BackBufferStride, newformat);
                    infilt.ApplyInPlace(UMI);
                    writebit.Unlock();
                    return BitmapFrame.Create(writebit);
                }

                //convert to bitmap, as all the filters seem gear towards it
                using (Bitmap bufferBitmap = new Bitmap(writebit.PixelWidth, writebit.PixelHeight, writebit.BackBufferStride, newformat, writebit.BackBuffer))
                {
                    //this will also create a new image, blerg, I should find a way of converting these too
                    BitmapSource rtn = ApplyAndCreate(filter, bufferBitmap);

                    //keep BitmapFrame definition to maintain compatibility with AForge filters
                    writebit.Unlock();
                    return BitmapFrame.Create(rtn);
                }
            }
            catch (Exception ex)
            {
                logger.Error("problem applying filter", ex);
                StatusMessage.Publish(StatusMessage.eMessageType.ShowError, "Error in " + filter.GetType().Name + " >>> " + ex.Message);
            }
            finally 
            {
                if (writebit != null)
                {
                    if (writebit.CanFreeze)
                    {
                        writebit.Freeze();
                    }
                    writebit = null;
                    System.GC.Collect();
                }

                StatusMessage.Publish(StatusMessage.eMessageType.StopProgress, "Completed " + filter.GetType().Name + " : " + (int)(DateTime.Now - start).TotalMilliseconds);
            }
            
            return null;
        }

        /// <summary>
        /// Changes only the pixels inside rect, in place. The returned frame is the whole image
        /// with that area filtered, and rect is in pixels of the converted image.
        /// </summary>
        public static BitmapFrame ApplyFilter(IInPlacePartialFilter filter, BitmapSource bmf, Rectangle rect) 
        {
            if (filter == null) return null;
            DateTime start = DateTime.Now;
            WriteableBitmap writebit = null;

            try
            {
                StatusMessage.Publish(StatusMessage.eMessageType.StartProgress, "Started " + filter.GetType().Name);
                PixelFormat newformat;
                //first convert the format for input - output from the first filter being a required format for remaining filters
                ConvertIfNeeded(filter, bmf, out newformat, out writebit);

                // The buffer is wrapped in the format ConvertIfNeeded reports for it.
                writebit.Lock();

                using (Bitmap bufferBitmap = new Bitmap(writebit.PixelWidth, writebit.PixelHeight, writebit.BackBufferStride, newformat, writebit.BackBuffer))
                {
                    filter.ApplyInPlace(bufferBitmap, rect); 
                    writebit.Unlock();
                    return BitmapFrame.Create(writebit);
                }
            }
            catch (Exception ex)
            {
                logger.Error("problem applying filter", ex);
                StatusMessage.Publish(StatusMessage.eMessageType.ShowError, "Error in " + filter.GetType().Name + " >>> " + ex.Message);
            }
            finally 
            {
                if (writebit != null)
                {
                    if (writebit.CanFreeze)
                    {
                        writebit.Freeze();
                    }
                    writebit = null;
                    System.GC.Collect();
                }

                StatusMessage.Publish(StatusMessage.eMessageType.StopProgress, "Completed " + filter.GetType().Name + " : " + (int)(DateTime.Now - start).TotalMilliseconds);
            }
            
            return null;
        }

        /// <summary>
        /// Some filters require processing images to be in specific formats
        /// </summary>
        private static void ConvertIfNeeded(object filter, BitmapSource bmf, out PixelFormat format, out WriteableBitmap writeableBitmap)
        {
            //default
            format = PixelFormat.Format24bppRgb;
            IFilterInformation fi = filter as IFilterInformation;
            // bmf's format is looked up through ConvertToIFormat, e.g. Pbgra32 is checked as
            // Format32bppArgb.
            if (fi != null && !fi.FormatTranslations.ContainsKey(ConvertToIFormat(bmf.Format)))
            {
                if (fi.FormatTranslations.Count == 1)
                {
                    writeableBitmap = new WriteableBitmap(ConvertToFormat(bmf, ConvertFromIFormat(fi.FormatTranslations.Keys.First())));
                    format = fi.FormatTranslations.Keys.First();
                }
                else
                {
                    writeableBitmap = new WriteableBitmap(ConvertTo24(bmf));
                }
            }
            else
            {
                writeableBitmap = new WriteableBitmap(bmf);
                // 24bpp sources stay 24bpp; everything else is taken as 32bpp.
                format = bmf.Format.BitsPerPixel == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            }
        }

        /// <summary>
        /// Helper to convert between non-wpf and WPF pixels formats
        /// </summary>
        private static BitmapSource ConvertToFormat(BitmapSource bmf, System.Windows.Media.PixelFormat pixelFormat)
        {
            // Frozen so the converted bitmap can be shared and read from any thread.
            FormatConvertedBitmap fbmp = new FormatConvertedBitmap(bmf, pixelFormat, bmf.Palette, 0.0d);
            fbmp.Freeze();
            return fbmp;
        }

        /// <summary>
        /// Helper to convert between WPF format and non-WPF
        /// </summary>
        public static System.Drawing.Imaging.PixelFormat ConvertToIFormat(System.Windows.Media.PixelFormat format)
        {
            if (format == PixelFormats.Rgb24)
            {
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            }
            else if (format == PixelFormats.Pbgra32)
            {
                return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }
            else if (format == PixelFormats.Bgra32)
            {
                return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }
            else if (format == PixelFormats.Bgr24)
            {
                return System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            }
            else
                return System.Drawing.Imaging.PixelFormat.Undefined;
        }

        /// <summary>
        /// 32bpp ARGB gives Pbgra32, 24bpp RGB gives Bgr24, 8bpp indexed gives Indexed8, and any
        /// other format falls back to Bgr24.
        /// </summary>
        public static System.Windows.Media.PixelFormat ConvertFromIFormat(System.Drawing.Imaging.PixelFormat format)
        {
            // Format24bppRgb is stored blue first, as Bgr24 is.
            if (format == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                return PixelFormats.Bgr24;
            }
            else if (format == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                return PixelFormats.Pbgra32;
            }
            else if (format == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                return PixelFormats.Bgra32;
            }
            else if (format == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                return PixelFormats.Bgr24;
            }
            else if (format == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                return PixelFormats.Indexed8;
            }
            else
                return PixelFormats.Bgr24;
        }

        /// <summary>
        /// Bgr24 maps to Format24bppRgb in ConvertToIFormat, matching the 24bpp format
        /// ConvertIfNeeded reports for this path.
        /// </summary>
        private static FormatConvertedBitmap ConvertTo24(BitmapSource bmf)
        {
            FormatConvertedBitmap formatted = new FormatConvertedBitmap();
            formatted.BeginInit();
            formatted.Source = bmf;
            formatted.DestinationFormat = PixelFormats.Bgr24;
            formatted.EndInit();
            formatted.Freeze();
            return formatted;
        }

        /// <summary>
        /// Helper to wrap filter conversion to avoid memory leaks
        /// </summary>
        private static BitmapSource ApplyAndCreate(IFilter filter, Bitmap b)
        {
            //special case to handle the IInPlaceFilter interfaces where the source must eq the destination. Otherwise the filter is not unique
            IInPlaceFilter infilt = filter as IInPlaceFilter;

            if (infilt != null) 
            {
                infilt.ApplyInPlace(b); //this should be inplace
                return FromHBitmap(b.GetHbitmap(System.Drawing.Color.FromArgb(0, 0, 0, 0)));
            }

            using (Bitmap newb = filter.Apply(b))
            {
                return FromHBitmap(newb.GetHbitmap(System.Drawing.Color.FromArgb(0, 0, 0, 0)));
            }
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies the pixels behind a GDI bitmap handle, then deletes the handle.
        /// </summary>
        internal static BitmapSource FromHBitmap(IntPtr hbm)
        {
            try { return Imaging.CreateBitmapSourceFromHBitmap(hbm, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()); }
            finally { DeleteObject(hbm); }
        }

        /// <summary>
        /// in-situ blend the merge with the target
        /// </summary>
        public static BitmapFrame BlendFrames(BitmapFrame target, BitmapFrame merge, Func<int, int, int> blendMethod)
        {
            DateTime start = DateTime.Now;
            try
            {
                // Delegates compare by method and target, so only BlendMode.Normal or a delegate
                // to the same method takes this path.
                if (blendMethod == BlendMode.Normal)
                {
                    RenderTargetBitmap bmp = new RenderTargetBitmap(target.PixelWidth,
                                                               target.PixelHeight,
                                                               target.DpiX,
                                                               target.DpiY,
                                                               PixelFormats.Pbgra32);
                    DrawingVisual dv = new DrawingVisual();
                    using (DrawingContext context = dv.RenderOpen())
                    {
                        // Both images are drawn at target's size in device-independent units, so a
                        // merge of another size is stretched to fit.
                        context.DrawImage(target, new Rect(new System.Windows.Point(0d, 0d), new System.Windows.Size(bmp.Width, bmp.Height)));
                        context.DrawImage(merge, new Rect(new System.Windows.Point(0d, 0d), new System.Windows.Size(bmp.Width, bmp.Height)));
                    }
                    bmp.Render(dv);
                    return BitmapFrame.Create(bmp);
                }
                else
                {
                    //first convert to same color space, we need to lock them, so first convert
                    IFilter blend = new BlendFilter(blendMethod);  //brush is ignored at this point
                    PixelFormat newformat, mergeformat;
                    WriteableBitmap writemerge, writetarget;
                    ConvertIfNeeded(blend, merge, out mergeformat, out writemerge);
                    // Each wrapper takes the format its own conversion reports.
                    ConvertIfNeeded(blend, target, out newformat, out writetarget);

                    //blend in-situ
                    writetarget.Lock();
                    writemerge.Freeze(); //don't allow changes

                    using (Bitmap targetbmp = new Bitmap(writetarget.PixelWidth, writetarget.PixelHeight, writetarget.BackBufferStride, newformat, writetarget.BackBuffer))
                    {
                        using (Bitmap mergebmp = new Bitmap(writemerge.PixelWidth, writemerge.PixelHeight, writemerge.BackBufferStride, mergeformat, writemerge.BackBuffer))
                        {
                            //prepare applicator
                            blend = new BlendFilter(blendMethod, mergebmp);
                            BitmapSource bms = ApplyAndCreate(blend, targetbmp); 
                            writetarget.Unlock();
                            return BitmapFrame.Create(bms);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("problem applying blends", ex);
                StatusMessage.Publish(StatusMessage.eMessageType.ShowError, "Error in Merge " + ex.Message);
            }
            finally 
            {

                // The timing is published even when the blend failed and null is returned.
                StatusMessage.Publish(StatusMessage.eMessageType.StopProgress, "Completed Merge : " + (int)(DateTime.Now - start).TotalMilliseconds);
            }
            return null;
        }
    }
}
