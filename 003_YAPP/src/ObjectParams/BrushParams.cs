/*
 * Holds brush settings as dependency properties on a Freezable and turns them into a WPF Brush on
 * demand through FillBrush. Solid, linear and radial brushes are built fresh on each read from the
 * colour and direction values. The image brush is loaded from SelectedImage once and cached in ib
 * until the path changes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using log4net;
namespace YAPP.ObjectParams
{
    public class BrushParams : Freezable
    {
        private static ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly DependencyProperty SelectedBrushProperty = 
            DependencyProperty.Register("SelectedBrush"
            , typeof(BrushParams), typeof(BrushParams)
            , new PropertyMetadata(new BrushParams()));

        public static readonly DependencyProperty SelectedBrushTypeProperty =
            DependencyProperty.Register("SelectedBrushType"
            , typeof(eBrushType), typeof(BrushParams)
            , new PropertyMetadata(eBrushType.Solid));

        /// <summary>
        /// Angle in degrees handed to LinearGradientBrush; only the Linear type reads it.
        /// </summary>
        public static readonly DependencyProperty SelectedDirectionProperty =
            DependencyProperty.Register("SelectedDirection"
            , typeof(double), typeof(BrushParams)
            , new PropertyMetadata(0.0d));

        /// <summary>
        /// Solid uses only the start colour, and the gradients blend start to end; both default to
        /// black, so a gradient with untouched ends draws plain black.
        /// </summary>
        public static readonly DependencyProperty SelectedStartColorProperty =
            DependencyProperty.Register("SelectedStartColor"
            , typeof(Color), typeof(BrushParams)
            , new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty SelectedEndColorProperty =
            DependencyProperty.Register("SelectedEndColor"
            , typeof(Color), typeof(BrushParams)
            , new PropertyMetadata(Colors.Black));

        /// <summary>
        /// There is no default path. Image mode needs this to name a readable file. Any change,
        /// however it is made, clears the cached ImageBrush.
        /// </summary>
        public static readonly DependencyProperty SelectedImageProperty =
            DependencyProperty.Register("SelectedImage"
            , typeof(string), typeof(BrushParams)
            , new PropertyMetadata((d, e) => ((BrushParams)d).ib = null));

        public eBrushType SelectedBrushType
        {
            get { return (eBrushType)GetValue(SelectedBrushTypeProperty); }
            set { SetValue(SelectedBrushTypeProperty, value); }
        }

        public double SelectedDirection
        {
            get { return (double)GetValue(SelectedDirectionProperty); }
            set { SetValue(SelectedDirectionProperty, value); }
        }

        public Color SelectedStartColor
        {
            get { return (Color)GetValue(SelectedStartColorProperty); }
            set { SetValue(SelectedStartColorProperty, value); }
        }

        public Color SelectedEndColor
        {
            get { return (Color)GetValue(SelectedEndColorProperty); }
            set { SetValue(SelectedEndColorProperty, value); }
        }

        public string SelectedImage
        {
            get { return (string)GetValue(SelectedImageProperty); }
            // Clearing here as well forces a reload even when the same path is set again, since
            // the change callback only runs when the value differs.
            set { SetValue(SelectedImageProperty, value); ib = null; }
        }

        private ImageBrush ib;
        /// <summary>
        /// The gradient and solid cases return a new brush on every get; only Image hands back the
        /// same cached object between reads.
        /// </summary>
        public Brush FillBrush
        {
            get
            {
                switch (SelectedBrushType)
                {
                    case eBrushType.Solid:
                        return new SolidColorBrush(SelectedStartColor);
                    case eBrushType.Linear:
                        return new LinearGradientBrush(SelectedStartColor, SelectedEndColor, SelectedDirection);
                    case eBrushType.Radial:
                        return new RadialGradientBrush(SelectedStartColor, SelectedEndColor);
                    case eBrushType.Image:
                        //cache this so it does not always load, but only load it when
                        // set, or if it is null
                        if (ib == null)
                        {
                            try
                            {
                                // The whole file is read into memory first, so with
                                // BitmapCacheOption.None the frame decodes from the memory stream
                                // rather than the file.
                                MemoryStream memdata = new MemoryStream(File.ReadAllBytes(SelectedImage));
                                BitmapFrame imageFrame = BitmapFrame.Create(memdata, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                                imageFrame.Freeze();
                                ib = new ImageBrush(imageFrame);

                                //don't make this relative, as any changes to the original image will effect all future actions. No good for
                                //an override tile situation like this
                                ib.ViewportUnits = BrushMappingMode.Absolute;
                                ib.ViewboxUnits = BrushMappingMode.Absolute;

                                //set viewport to a 1 to 1 aspect with the image
                                ib.Viewport = ib.Viewbox = new Rect(0, 0, imageFrame.PixelWidth, imageFrame.PixelHeight);

                                //if the viewport is absolute, this should be tiled
                                ib.TileMode = TileMode.Tile;

                                //fill the viewport area
                                ib.Stretch = Stretch.Fill; 

                            }
                            catch (Exception ex)
                            {
                                // A missing or unreadable path, including a null SelectedImage,
                                // ends here; black is returned and ib stays null, so the next read
                                // tries the load again.
                                logger.Error("Problem loading image for brush", ex);
                                return Brushes.Black;
                            }
                        }

                        return ib;
                }
                return null;
            }
            set { }
        }

        /// <summary>
        /// Freezable needs this factory to make clones; it returns a plain instance.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BrushParams();
        }
    }
}
