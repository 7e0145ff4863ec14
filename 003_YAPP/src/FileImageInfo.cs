/*
 * Describes an image by name and picks the writer for it from the file extension; each writer
 * saves a LayersCanvas to a stream through IBitmapEncoder.Save. Standard raster formats go through
 * a WPF encoder holding one frame from the canvas. Icons and cursors are made through GDI+, with
 * cursor header bytes rewritten afterwards for type and hot spot. The .yapp format stores every
 * layer as PNG bytes plus its z-order inside XML, and its writer is also its own serialization
 * model: getters read the live canvas when saving, setters fill private fields that Load then
 * applies to the canvas.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using YAPP.Dialogs;
using YAPP.TransformObjects;
using System.Xml.Serialization;
using System.Reflection;
using log4net;

namespace YAPP
{
    /// <summary>
    /// Name is treated as a file path only when IsPath is true, and only then can Extension and
    /// Encoder be non-null.
    /// </summary>
    public class FileImageInfo
    {
        /// <summary>
        /// Premultiplied 32-bit BGRA until a caller sets another format.
        /// </summary>
        private PixelFormat _fileFormat = PixelFormats.Pbgra32;
        private string _fileName;
        private bool _isPath;
        private BitmapPalette _bitmapPalette;

        public FileImageInfo(string name, bool isPath)
        {
            _fileName = name;
            _isPath = isPath;
        }
        

        public BitmapPalette BitmapPalette
        {
            get
            {
                return _bitmapPalette;
            }
            set
            {
                _bitmapPalette = value;
            }
        }
        

        public PixelFormat PixelFormat
        {
            get
            {
                return _fileFormat;
            }
            set
            {
                _fileFormat = value;
            }
        }


        private double dpiX;

        public double DpiY
        {
            get { return dpiY; }
            set { dpiY = value; }
        }
        private double dpiY;

        public double DpiX
        {
            get { return dpiX; }
            set { dpiX = value; }
        }

        public bool IsPath
        {
            get { return _isPath; }
            set { _isPath = value; }
        }

        public string Name
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// e.g. "photos/Beach.PNG" gives "Beach".
        /// </summary>
        public string SimpleName
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_fileName);
            }
        }

        /// <summary>
        /// Builds a new encoder on every read, because a WPF BitmapEncoder can be saved only once.
        /// Matching uses only the lower-cased extension, so any unlisted extension gives null.
        /// </summary>
        public IBitmapEncoder Encoder
        {
            get
            {
                // Names not marked as paths get no encoder, whatever they end with.
                if (!_isPath)
                    return null;

                switch (Extension)
                {
                    case ".bmp":
                        return new AdapterEncoder(new BmpBitmapEncoder());
                    case ".jpg":
                    case ".jpeg":
                        return new AdapterEncoder(new JpegBitmapEncoder());
                    case ".png":
                        return new AdapterEncoder(new PngBitmapEncoder());
                    case ".tiff":
                    case ".tif":
                        return new AdapterEncoder(new TiffBitmapEncoder());
                    case ".gif":
                        return new AdapterEncoder(new GifBitmapEncoder());
                    case ".wmp":
                        return new AdapterEncoder(new WmpBitmapEncoder());
                    case ".cur":
                        return new CursorEncoder();
                    case ".ico":
                        return new IconEncoder();
                    case ".yapp":
                        return new YappEncoder();
                }
                return null;
            }
        }

        /// <summary>
        /// Includes the dot and is lower-cased, e.g. "Beach.PNG" gives ".png"; a name without an
        /// extension gives an empty string, which Encoder maps to null.
        /// </summary>
        public string Extension
        {
            get
            {
                if (!_isPath)
                    return null;
                return Path.GetExtension(_fileName).ToLower();
            }
        }



        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Releases the HICON that Bitmap.GetHicon creates in the icon and cursor writers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Writes and reads .yapp with XmlSerializer, using this class as the document model.
        /// During Save the public getters read _lc, so size and layers come from the live canvas;
        /// during deserialization the setters store into w, h, pf, bp and _list, which Load then
        /// copies onto the target canvas. The palette is left out of the XML.
        /// </summary>
        public class YappEncoder : IBitmapEncoder
        {
            private LayersCanvas _lc;

            /// <summary>
            /// The getter serves saving from _lc; the setter only records the value in pf on a
            /// deserialized instance.
            /// </summary>
            public PixelFormat PixelFormat
            {
                get
                {
                    return _lc.PixelFormat;
                }
                set
                {
                    pf = value;
                }
            }

            [XmlIgnore]
            public BitmapPalette BitmapPalette
            {
                get
                {
                    return _lc.BitmapPalette;
                }
                set
                {
                    bp = value;
                }
            }

            /// <summary>
            /// One layer in the XML: the frame itself is excluded, so it travels as PNG bytes in
            /// Image, alongside the z-order that becomes Panel.ZIndex. The parameterless
            /// constructor is what XmlSerializer uses when reading.
            /// </summary>
            public class Layer
            {
                private BitmapFrame _frame;
                private int _zorder;

                [XmlIgnore]
                public BitmapFrame Frame
                {
                    get { return _frame; }
                    set { _frame = value; }
                }

                public int Zorder
                {
                    get { return _zorder; }
                    set { _zorder = value; }
                }

                /// <summary>
                /// Encodes the frame as PNG on every read; the setter decodes the PNG back and
                /// keeps its first frame.
                /// </summary>
                public byte[] Image
                {
                    get
                        {
                            PngBitmapEncoder pBmpEncoder = new PngBitmapEncoder();
                            pBmpEncoder.Frames.Add(_frame);
                            MemoryStream ms = new MemoryStream();
                            pBmpEncoder.Save(ms);
                            return ms.ToArray();
                        }
                    set
                        {
                            MemoryStream ms = new MemoryStream(value, false);
                            ms.Seek(0, SeekOrigin.Begin);
                            PngBitmapDecoder decoder =
                                new PngBitmapDecoder(ms,
                                    BitmapCreateOptions.None,
                                    BitmapCacheOption.None);
                            _frame = decoder.Frames[0];
                        }
                }

                public Layer()
                {
                }

                public Layer(BitmapFrame frame, int zorder)
                {
                    _frame = frame;
                    _zorder = zorder;
                }
            }

            private double w;
            /// <summary>
            /// Same split as PixelFormat: the saved value comes from the canvas, while a read value
            /// is kept in w for Load.
            /// </summary>
            public double LCWidth
            {
                get { return _lc.Width;}
                set { w = value;}
            }

            private double h;
            public double LCHeight
            {
                get {return _lc.Height; }
                set {h = value; }
            }

            private PixelFormat pf;
            private BitmapPalette bp;

            private List<Layer> _list;

            /// <summary>
            /// Failures are logged and passed on to the caller.
            /// </summary>
            public bool Save(LayersCanvas lc, Stream stream)
            {
                // _lc must be set before serializing, because the getters read from the canvas.
                _lc = lc;
                try
                {
                    XmlSerializer s =
                        new XmlSerializer(typeof(YappEncoder));

                    // The whole encoder, including each layer's PNG bytes, is written as XML to
                    // the caller's stream.
                    s.Serialize(stream, this);
                }
                catch (Exception ex)
                {
                    logger.Error("oops", ex);
                    throw;
                }

                return true;
            }

            public bool Load(LayersCanvas lc, Stream stream)
            {
                _lc = lc;

                try
                {
                    XmlSerializer s =
                        new XmlSerializer(typeof(YappEncoder));
                    // A separate instance receives the file's content; its private fields then
                    // hold the width, height and layers read from the XML.
                    YappEncoder re = s.Deserialize(stream) as YappEncoder;
                    _lc.Width = re.w;
                    _lc.Height = re.h;

                    // Layers are inserted in file order, and each new canvas's ZIndex is set from
                    // the stored z-order, so stacking follows the saved values rather than
                    // insertion order.
                    foreach (var layer in re._list)
                    {
                        var pc = _lc.InsertLayer(layer.Frame);
                        pc.SetValue(Panel.ZIndexProperty, layer.Zorder);
                    }

                    _lc.Width = re.w;
                    _lc.Height = re.h;
                }
                catch (Exception ex)
                {
                    logger.Error("oops", ex);
                    throw;
                }

                return true;
            }
            /// <summary>
            /// Rebuilds the list from every child of _lc on each read, casting each child to
            /// PainterCanvas; without a canvas the list is empty. The setter copies the given
            /// layers.
            /// </summary>
            public List<Layer> DrawingVisuals
            {
                get
                {
                    _list = new List<Layer>();
                    if (_lc != null)
                        foreach (PainterCanvas pc in _lc.Children)
                            _list.Add(new Layer(pc.TopFrame, (int)pc.GetValue(Panel.ZIndexProperty)));
                    return _list;
                }
                set
                {
                    _list = new List<Layer>(value);
                }
            }
        }

        /// <summary>
        /// Writes cursor files by saving an icon and rewriting its header; Load reverses the type
        /// change so a cursor stream can be decoded as an icon.
        /// </summary>
        public class CursorEncoder : IBitmapEncoder
        {
            /// <summary>
            /// Patches the caller's stream in place, so it must be writable, seekable and at least
            /// 14 bytes long. Byte 2 is the ICO/CUR image-type field and becomes 1, the icon type;
            /// each ReadByte moves one byte on, so the zeros land at bytes 11 and 13, the high
            /// bytes of the first entry's hot-spot fields.
            /// </summary>
            public static BitmapSource Load(MemoryStream stream)
            {
                stream.Seek(2, SeekOrigin.Begin);
                stream.WriteByte(0x01);
                stream.Seek(10, SeekOrigin.Begin);
                stream.ReadByte();
                stream.WriteByte(0x00);
                stream.Seek(12, SeekOrigin.Begin);
                stream.ReadByte();
                stream.WriteByte(0x00);
                stream.Seek(0, SeekOrigin.Begin);
                return BitmapFrame.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
            }

            /// <summary>
            /// Set from the configuration dialog; stays (0, 0) unless the user confirms.
            /// </summary>
            private Point hotSpot = new Point(0, 0);

            /// <summary>
            /// Returns false and writes nothing when the dialog is not confirmed.
            /// </summary>
            public bool Save(LayersCanvas lc, Stream stream)
            {
                BitmapFrame source = lc.FrameCreateHelper();
                if (ShowUserConfig(source))
                {
                    WriteableBitmap img = new WriteableBitmap(source);

                    // The GDI+ bitmap is built over the WriteableBitmap's back buffer with a
                    // converted pixel format, so img must stay alive until bmp is disposed.
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img.PixelWidth,
                            img.PixelHeight,
                            img.BackBufferStride,
                            WPFUnmanagedImage.ConvertToIFormat(img.Format),
                            img.BackBuffer);
                    IntPtr hicon = bmp.GetHicon();
                    System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hicon);
                    icon.Save(stream);
                    // The icon does not own its handle, so the handle is destroyed as well.
                    icon.Dispose();
                    DestroyIcon(hicon);
                    bmp.Dispose();

                    // Turns the icon header written above into a cursor header: byte 2 becomes 2,
                    // the cursor type; bytes 8 and 9 are zeroed; bytes 10 and 12 receive the hot
                    // spot's low bytes. The stream must be seekable and is left at position 0.
                    stream.Seek(2, SeekOrigin.Begin);
                    stream.WriteByte(2);
                    stream.Seek(8, SeekOrigin.Begin);
                    stream.WriteByte(0);
                    stream.Seek(9, SeekOrigin.Begin);
                    stream.WriteByte(0);
                    stream.Seek(10, SeekOrigin.Begin);
                    stream.WriteByte((byte)hotSpot.X);
                    stream.Seek(12, SeekOrigin.Begin);
                    stream.WriteByte((byte)hotSpot.Y);
                    stream.Seek(0, SeekOrigin.Begin);
                    img.Freeze();
                    img = null;

                    return true;
                }
                return false;
            }

            /// <summary>
            /// Only an explicit true from the dialog counts; false or null leaves the hot spot
            /// unchanged and makes Save return false.
            /// </summary>
            public bool ShowUserConfig(BitmapFrame frame)
            {
                CursorConfig cc = new CursorConfig(frame);
                bool? result = cc.ShowDialog();
                if (result != null && (bool)result)
                    hotSpot = cc.HotSpot;
                return result != null && (bool)result;
            }
        }

        /// <summary>
        /// Same GDI+ path as the cursor writer, without a dialog or header changes.
        /// </summary>
        public class IconEncoder : IBitmapEncoder
        {
            public bool Save(LayersCanvas lc, Stream stream)
            {
                BitmapFrame source = lc.FrameCreateHelper();
                WriteableBitmap img = new WriteableBitmap(source);

                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(img.PixelWidth,
                        img.PixelHeight,
                        img.BackBufferStride,
                        WPFUnmanagedImage.ConvertToIFormat(img.Format),
                        img.BackBuffer);
                IntPtr hicon = bmp.GetHicon();
                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hicon);
                icon.Save(stream);
                // The icon does not own its handle, so the handle is destroyed as well.
                icon.Dispose();
                DestroyIcon(hicon);
                bmp.Dispose();

                img.Freeze();
                img = null;

                return true;
            }
        }

        /// <summary>
        /// Saves the frame from FrameCreateHelper as the single frame of the wrapped WPF encoder;
        /// each instance is good for one Save.
        /// </summary>
        public class AdapterEncoder : IBitmapEncoder
        {
            private BitmapEncoder _enc;

            public AdapterEncoder(BitmapEncoder enc)
            {
                _enc = enc;
            }

            public bool Save(LayersCanvas lc, Stream stream)
            {
                BitmapFrame bf = lc.FrameCreateHelper();
                _enc.Frames.Add(bf);

                _enc.Save(stream);
                return true;
            }

        }
    }
}
