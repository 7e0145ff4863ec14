/*
 * Holds one open picture as a stack of PainterCanvas children that share the canvas size, each
 * shown inside a MyScrollViewer on its own TabItem. Opening, saving, printing, pasting, resizing
 * and layer commands all enter here, and most drawing work is passed to the current layer. Edits
 * are grouped into undo steps by pairing StartUndo, which pushes a step and marks it pending, with
 * SaveUndo, which fills the pending step and clears the mark. Size, DPI, pixel format and palette
 * live in the FileImageInfo, so replacing that object during Save As must carry them across.
 * Several methods climb the visual parent chain to the hosting TabControl and so need the canvas
 * to be placed in a tab first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Microsoft.Win32;
using System.Printing;
using System.Windows.Xps;
using YAPP.UndoRedo;
using YAPP.Framework;
using YAPP.TransformObjects;

namespace YAPP
{
    public class LayersCanvas : Canvas
    {
        private const string NewImageName = "New Image";
        private FileImageInfo _fileImageInfo;
        private readonly IUndoRedoManager _undoRedoManager;
        /// <summary>
        /// True while a step pushed by StartUndo has not yet been filled by SaveUndo; any new step
        /// or layer push first closes it so edits are not lost or merged into the wrong step.
        /// </summary>
        private bool _bUndoRedoDirty;
        /// <summary>
        /// Print options (printer, orientation, zoom, centring) used by Print and exposed through
        /// the PageLayout property.
        /// </summary>
        private PageLayout _pagelayout = new PageLayout();
        /// <summary>
        /// The layer that tools, mouse input and clipboard commands act on; stays null until the
        /// first layer is inserted.
        /// </summary>
        private PainterCanvas _currentLayer;
        public string Printer;
        public string PrinterName;
        private static log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public LayersCanvas()
            : base()
        {
            // The size handler keeps every layer the size of the canvas, and the Loaded handler
            // applies the zoom choice once the canvas sits in its scroll viewer.
            _undoRedoManager = new FineUndoRedoManager(this);
            SizeChanged += new SizeChangedEventHandler(LayersCanvas_SizeChanged);
            Loaded += new RoutedEventHandler(LayersCanvas_Loaded);
        }

        private void LayersCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Zoom casts Parent to a scroll viewer, so this is done on Loaded rather than in the
            // constructor, when no parent exists yet.
            Zoom(ZoomMessage.GetCurrentChoice());
        }

        private void LayersCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DoSizeChanged();
        }

        /// <summary>
        /// Copies the canvas Width and Height onto each layer, assigning only where they differ;
        /// every child is assumed to be a PainterCanvas.
        /// </summary>
        private void DoSizeChanged()
        {
            foreach (PainterCanvas pc in Children)
            {
                if (pc.Height != Height)
                {
                    pc.Height = Height;
                }
                if (pc.Width != Width)
                {
                    pc.Width = Width;
                }
            }
        }

        /// <summary>
        /// Builds a document either from a file (isPath true) or as a blank 600 by 480 picture with
        /// a white background layer. A file in the program's own format is loaded by its encoder
        /// straight into this canvas; any other file is decoded to a bitmap that becomes the first
        /// layer. A failed load is reported and a blank layer is inserted so the tab still has
        /// something to show.
        /// </summary>
        public LayersCanvas(string fileName, bool isPath)
            : this()
        {
            _fileImageInfo = new FileImageInfo(fileName, isPath);
            Width = 600;
            Height = 480;
            if (isPath)
            {
                try
                {
                    // Files in the program's own format carry their own layers, so the encoder
                    // fills this canvas rather than a single bitmap being decoded.
                    if (_fileImageInfo != null && _fileImageInfo.Encoder?.GetType() == typeof(FileImageInfo.YappEncoder))
                    {
                        MemoryStream ms = new MemoryStream(File.ReadAllBytes(fileName));
                        ((FileImageInfo.YappEncoder)_fileImageInfo.Encoder).Load(this, ms);
                    }
                    else
                    {
                        MemoryStream ms = new MemoryStream(File.ReadAllBytes(fileName));
                        BitmapSource bmf;
                        // Cursor files go through the cursor encoder instead of
                        // BitmapFrame.Create.
                        if (_fileImageInfo.Extension == ".cur")
                        {
                            bmf = FileImageInfo.CursorEncoder.Load(ms);
                        }
                        else
                        {
                            bmf = BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                        }
                        SetBitmapSource(bmf);
                    }
                    // Restarting after the load leaves a freshly opened file with nothing to undo.
                    _undoRedoManager.Restart();
                    UpdateMRU(fileName);
                }
                catch (Exception ex)
                {
                    LayersCanvas.InformUser("File Open", ex);
                    InsertLayer(null);
                }
            }
            else
            {
                InsertLayer(null);
            }
        }

        /// <summary>
        /// DPI, format and palette are read from the original bitmap before ConvertToOurDPI, so a
        /// later save can restore them; the canvas then takes the converted bitmap's pixel size,
        /// e.g. a 1024 by 768 image makes a 1024 by 768 canvas, before the image becomes a layer.
        /// </summary>
        public void SetBitmapSource(BitmapSource bmf)
        {
            PixelFormat = bmf.Format;
            BitmapPalette = bmf.Palette;
            DpiY = bmf.DpiY;
            DpiX = bmf.DpiX;
            bmf = FineUndoRedoManager.ConvertToOurDPI(bmf);
            Width = bmf.PixelWidth;
            Height = bmf.PixelHeight;
            InsertLayer(bmf);
        }

        /// <summary>
        /// Creates a canvas for the path, wraps it in a MyScrollViewer inside a new TabItem headed
        /// with the simple name, adds the tab and focuses it. Returns the new canvas, or null after
        /// telling the user when anything throws.
        /// </summary>
        internal static LayersCanvas FileOpen(TabControl tc, string path, bool isPath)
        {
            try
            {
                LayersCanvas lc = new LayersCanvas(path, isPath);
                ScrollViewer sv = new MyScrollViewer(lc);
                TabItem tabItem = new TabItem();

                tabItem.Header = lc._fileImageInfo.SimpleName;
                tabItem.Content = sv;
                sv.Content = lc;
                tc.Items.Add(tabItem);
                tabItem.Focus();
                return lc;
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("File Open", ex);
                return null;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return base.VisualChildrenCount;
            }
        }

        /// <summary>
        /// Opens another document in the same TabControl that hosts this canvas.
        /// </summary>
        internal LayersCanvas FileOpen(string path, bool isPath)
        {
            try
            {
                TabItem tabItem = null;
                TabControl tc = GetParentTabControl(this, ref tabItem);
                return FileOpen(tc, path, isPath);
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("File Open", ex);
                return null;
            }
        }

        /// <summary>
        /// Shows the open dialog; only an accepted choice updates the recent-files list, publishes
        /// the open message and opens the file in a new tab.
        /// </summary>
        internal static void FileOpen(TabControl tc)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                bool? accepted = ofd.ShowDialog();
                if (accepted.HasValue && accepted.Value)
                {
                    UpdateMRU(ofd.FileName);
                    FileOpenMessage.Publish(ofd.FileName);
                    FileOpen(tc, ofd.FileName, true);
                }
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("File Open", ex);
            }
        }

        /// <summary>
        /// Walks up the logical parent chain recursively, recording the nearest TabItem passed on
        /// the way and returning the first TabControl found. The tabItem argument is filled through
        /// ref because callers need both the control and the item that holds this canvas.
        /// </summary>
        private static TabControl GetParentTabControl(FrameworkElement element, ref TabItem tabItem)
        {
            FrameworkElement fe = element.Parent as FrameworkElement;
            if (fe is TabItem)
            {
                tabItem = fe as TabItem;
            }
            else if (fe is TabControl)
            {
                return fe as TabControl;
            }
            return GetParentTabControl(fe, ref tabItem);
        }

        /// <summary>
        /// True when the tab holding this canvas is the selected tab of its TabControl.
        /// </summary>
        private bool IsSelectedTab()
        {
            TabItem tabItem = null;
            TabControl tc = GetParentTabControl(this, ref tabItem);
            return tc.SelectedItem == tabItem;
        }

        /// <summary>
        /// Opens a blank "New Image" tab and, when a bitmap is given, makes it that document's
        /// start image and canvas size.
        /// </summary>
        private void DoNewImage(string name, BitmapSource bmf)
        {
            LayersCanvas lc = FileOpen(name, false);
            if (bmf != null)
            {
                lc.InsertStartImage(bmf);
            }
        }

        /// <summary>
        /// Unlike SetBitmapSource, DPI is taken before the DPI conversion but format and palette
        /// are taken after it, and the image goes into the current layer instead of a new one.
        /// </summary>
        internal void InsertStartImage(BitmapSource bmf)
        {
            DpiX = bmf.DpiX;
            DpiY = bmf.DpiY;
            bmf = FineUndoRedoManager.ConvertToOurDPI(bmf);
            CurrentCanvas.InsertStartImage(bmf);
            PixelFormat = bmf.Format;
            BitmapPalette = bmf.Palette;
            Width = bmf.PixelWidth;
            Height = bmf.PixelHeight;
        }

        internal void RemoveLastUndo()
        {
            _undoRedoManager.RemoveLastUndo();
        }

        /// <summary>
        /// Closes any pending step first, then pushes a new step named for the action on the
        /// current layer and marks it pending until SaveUndo.
        /// </summary>
        internal void StartUndo(string name)
        {
            if (_bUndoRedoDirty)
            {
                SaveUndo();
            }

            _undoRedoManager.PushStep(name, CurrentCanvas);
            _bUndoRedoDirty = true;
        }

        /// <summary>
        /// Passes the pending flag to the manager, which fills the open step, and clears the flag.
        /// </summary>
        internal void SaveUndo()
        {
            _undoRedoManager.PopulateStep(_bUndoRedoDirty);
            _bUndoRedoDirty = false;
        }

        /// <summary>
        /// Without a path, control goes to Save As, which sets a path and calls back here.
        /// Non-drawing tools are removed and the pending step is closed before encoding, so neither
        /// ends up in the file. Only a completed save is marked as saved.
        /// </summary>
        public bool DoFileSave()
        {
            try
            {
                if (_fileImageInfo == null || !_fileImageInfo.IsPath)
                {
                    return DoFileSaveAs();
                }

                // Tools that are not drawings are stripped and the pending step closed before
                // encoding, as the summary above explains.
                RemoveNonDrawingTools();
                SaveUndo();
                var encoder = _fileImageInfo.Encoder;
                try
                {
                    // FileMode.Create overwrites an existing file; the encoder held by the file
                    // info writes the document and reports whether it succeeded.
                    using (FileStream fs = new FileStream(_fileImageInfo.Name, FileMode.Create))
                    {
                        fs.SetLength(0);
                        bool saved = encoder.Save(this, fs);
                        if (saved)
                        {
                            _undoRedoManager.MarkSaved();
                        }
                        return saved;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Problem doing file save", ex);
                    LayersCanvas.InformUser("Problem saving file", ex);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("Save As", ex);
                return false;
            }
        }

        /// <summary>
        /// Logs the failure at debug level and shows it in a message box whose caption is the
        /// operation name.
        /// </summary>
        private static void InformUser(string operation, Exception ex)
        {
            logger.Debug("There has been a problem performing " + operation + "\r\n\r\n" + ex.Message);
            logger.Debug(operation);
            MessageBox.Show("There has been a problem performing " + operation + "\r\n\r\n" + ex.Message, operation);
        }

        /// <summary>
        /// Adds a PainterCanvas with the next free layer name, makes it current, sizes it to the
        /// canvas and sets its z-index to the child count minus one, e.g. 2 for a third layer,
        /// which places it above the layers added before it.
        /// </summary>
        private void InsertBlankLayer()
        {
            PainterCanvas pc = new PainterCanvas(this, GetLayerName());
            Children.Add(pc);
            _currentLayer = pc;
            DoSizeChanged();
            SetZIndex(pc, Children.Count - 1);
        }

        /// <summary>
        /// Adds a new layer and makes it current. A null bitmap gives a white background; a bitmap
        /// matching the canvas size becomes the start image; any other bitmap may enlarge the
        /// canvas after asking, then sits as a movable image object over a transparent background.
        /// The layer list is published and a layer step is pushed for undo.
        /// </summary>
        internal PainterCanvas InsertLayer(BitmapSource bitmapFrame)
        {

            if (CurrentCanvas != null)
            {
                // Clears the non-drawing items (such as selections) from the layer being left
                // before a new one becomes current.
                CurrentCanvas.ClearNonDrawings();
            }

            InsertBlankLayer();
            if (bitmapFrame != null)
            {
                if (bitmapFrame.Width != Width || bitmapFrame.Height != this.Height)
                {
                    FitToSizeCheck(bitmapFrame);

                    CurrentCanvas.AddBackgroundRect(Brushes.Transparent);
                    YAPP.DrawingObjects.Image image = new YAPP.DrawingObjects.Image(CurrentCanvas, bitmapFrame, CurrentCanvas.PainterCanvasEnvironment);
                    DrawingVisualAdapter dva = new DrawingVisualAdapter(image);
                    dva.Draw();
                    CurrentCanvas.AddNewDrawingObject(dva);
                }
                else
                {
                    CurrentCanvas.InsertStartImage(bitmapFrame);
                }
            }
            else
            {
                CurrentCanvas.AddBackgroundRect(Brushes.White);
            }
            LayersMessage.Publish(Children, Children[Children.Count - 1] as PainterCanvas);
            // Labels the layer step "Begin " plus the document's simple name.
            StartUndoLayer("Begin " + _fileImageInfo.SimpleName);
            return CurrentCanvas;
        }

        /// <summary>
        /// When the image is larger than the canvas in either direction, asks the user and, on Yes,
        /// grows each side to the larger of the two; e.g. canvas 600 by 480 with an 800 by 300
        /// image becomes 800 by 480. Resize records its own undo step.
        /// </summary>
        private void FitToSizeCheck(BitmapSource bitmapFrame)
        {
            int width = (int)Width;
            int height = (int)Height;
            if (bitmapFrame.Width > Width || bitmapFrame.Height > Height)
            {
                if (MessageBox.Show("The image is larger than the canvas size do you want auto increase the size?", "Size", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    width = (int)(Width > bitmapFrame.Width ? Width : bitmapFrame.Width);
                    height = (int)(Height > bitmapFrame.Height ? Height : bitmapFrame.Height);
                    Resize(new Size(width, height), true);
                }
            }
        }

        /// <summary>
        /// Closes any pending step, then pushes a layer entry; the flag stays false because no edit
        /// is left open.
        /// </summary>
        private void StartUndoLayer(string label)
        {
            if (_bUndoRedoDirty)
            {
                SaveUndo();
            }
            _undoRedoManager.PushLayer(label, CurrentCanvas);
            _bUndoRedoDirty = false;
        }

        /// <summary>
        /// The first layer is "Background"; later ones take the smallest unused "Layer n", e.g.
        /// with Background, Layer 1 and Layer 3 present the next is Layer 2.
        /// </summary>
        private string GetLayerName()
        {
            if (Children.Count == 0)
            {
                return "Background";
            }
            int i = 0;
            bool ok = false;
            do
            {
                i++;
                ok = true;
                string name = "Layer " + i;
                foreach (PainterCanvas pc in Children)
                {
                    if (pc.LayerName == name)
                    {
                        ok = false;
                        break;
                    }
                }
            } while (!ok);
            return "Layer " + i;
        }

        public string SimpleName
        {
            get { return _fileImageInfo.SimpleName; }
        }

        /// <summary>
        /// These image properties are stored on the FileImageInfo, so they are lost if that object
        /// is replaced without copying them.
        /// </summary>
        public BitmapPalette BitmapPalette
        {
            get
            {
                return _fileImageInfo.BitmapPalette;
            }
            set
            {
                _fileImageInfo.BitmapPalette = value;
            }
        }

        public double DpiY
        {
            get
            {
                return _fileImageInfo.DpiY;
            }
            set
            {
                _fileImageInfo.DpiY = value;
            }
        }
        public double DpiX
        {
            get
            {
                return _fileImageInfo.DpiX;
            }
            set
            {
                _fileImageInfo.DpiX = value;
            }
        }

        public PixelFormat PixelFormat
        {
            get
            {
                return _fileImageInfo.PixelFormat;
            }
            set
            {
                _fileImageInfo.PixelFormat = value;
            }
        }

        public bool HasUndo
        {
            get { return _undoRedoManager.HasUndo; }
        }

        public bool HasRedo
        {
            get { return _undoRedoManager.HasRedo; }
        }

        /// <summary>
        /// A request message has a value computed and returned through SetRetVal as a percentage
        /// string; a zoom message applies its "Zoom" percentage as a layout scale, e.g. "150" gives
        /// a scale of 1.5. Both end by redrawing and laying out the parent scroll viewer, which
        /// must be a MyScrollViewer.
        /// </summary>
        internal void Zoom(ZoomMessage message)
        {
            if (message.IsReq)
            {
                ScrollViewer sv = (ScrollViewer)Parent;
                switch (message.ReqType.ToLower())
                {
                    // Percentage that fits the width, truncated to a whole number: a viewport 800
                    // wide over a canvas 1600 wide gives "50".
                    case "width":
                        message.SetRetVal(((int)(100 * sv.ViewportWidth / Width)).ToString());
                        break;
                    // Fits the width unless that would overflow vertically, then fits the height:
                    // viewport 800 by 600 and canvas 600 by 1200 gives 800/600 times 1200 = 1600 >
                    // 600, so 600/1200 and "50".
                    case "window":
                        var widthZoom = sv.ViewportWidth / this.Width;
                        if (widthZoom * Height > sv.ViewportHeight)
                        {
                            widthZoom = sv.ViewportHeight / this.Height;
                        }
                        message.SetRetVal((widthZoom * 100).ToString());
                        break;
                }
            }
            else if (message.IsZoom)
            {
                var zoom = double.Parse(message.Properties["Zoom"] as string) / 100.0;
                // A LayoutTransform, unlike a RenderTransform, changes the measured size, so the
                // scroll viewer's extent follows the zoom.
                LayoutTransform = new ScaleTransform(zoom, zoom);
            }
            MyScrollViewer msv = (MyScrollViewer)Parent;
            msv.InvalidateVisual();
            msv.UpdateLayout();
        }

        /// <summary>
        /// Asks for a new name and type, swaps in a new FileImageInfo for it, renames the tab and
        /// saves through DoFileSave. Returns false when the dialog is cancelled or an error is
        /// reported.
        /// </summary>
        private bool DoFileSaveAs()
        {
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.AddExtension = true;
                sfd.FileName = _fileImageInfo.SimpleName + _fileImageInfo.Extension;
                sfd.Filter = "YAPP|*.yapp|PNG|*.png|Windows Bitmap Format|*.bmp|GIF|*.gif|JPEG|*.jpg|PDF|*.pdf|Tag Image File Format|*.tiff|Icon Format|*.ico|Cursor Format|*.cur";
                sfd.Title = "YAPP Save As";
                if (_fileImageInfo.Extension != null)
                {
                    // The filter splits into description and pattern pairs, so pattern j+1 is
                    // compared without its star; e.g. ".png" matches at j = 2 and selects the
                    // second entry, as FilterIndex counts from 1.
                    var fs = sfd.Filter.Split('|');
                    for (int j = 0; j < fs.Length; j += 2)
                    {
                        if (_fileImageInfo.Extension.ToLower() == fs[j + 1].Replace("*", ""))
                        {
                            sfd.FilterIndex = j / 2 + 1;
                            break;
                        }
                    }
                }
                bool? accepted = sfd.ShowDialog();
                if (accepted.HasValue && accepted.Value)
                {
                    // The replacement FileImageInfo would otherwise drop the DPI, format and
                    // palette of the current picture, so they are copied across.
                    double h = DpiX;
                    double v = DpiY;
                    PixelFormat px = PixelFormat;
                    BitmapPalette bp = BitmapPalette;
                    _fileImageInfo = new FileImageInfo(sfd.FileName, true);
                    _fileImageInfo.PixelFormat = px;
                    DpiX = h;
                    DpiY = v;
                    BitmapPalette = bp;
                    UpdateMRU(sfd.FileName);
                    FileOpenMessage fom = new FileOpenMessage();
                    fom.Properties["FileName"] = sfd.FileName;
                    TabItem tabItem = null;
                    LayersCanvas.GetParentTabControl(this, ref tabItem);
                    tabItem.Header = _fileImageInfo.SimpleName;
                    bool saved = DoFileSave();
                    // Published once the file exists, since the recent-files list drops missing files.
                    DrawingToolsManager.Instance.EventAggregator.Publish<FileOpenMessage>(fom);
                    return saved;
                }
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("Save As", ex);
            }
            return false;
        }

        /// <summary>
        /// Removing an existing entry before inserting keeps one entry per file; failures are only
        /// logged so they never stop an open or a save.
        /// </summary>
        private static void UpdateMRU(string fileName)
        {
            try
            {
                if (Properties.Settings.Default.MRU.Contains(fileName))
                {
                    Properties.Settings.Default.MRU.Remove(fileName);
                }
                Properties.Settings.Default.MRU.Insert(fileName);
                Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                logger.Error("Problem updating MRUs", ex);
            }
        }

        /// <summary>
        /// Gets the flattened frame for saving and, when its format differs from the document's
        /// stored format, converts it using the stored palette with an alpha threshold of 0.
        /// </summary>
        public BitmapFrame FrameCreateHelper()
        {
            BitmapFrame bms = FineUndoRedoManager.GetTopFrameForSave(this);
            if (bms.Format != PixelFormat)
            {
                FormatConvertedBitmap fcb = new FormatConvertedBitmap(bms, PixelFormat, BitmapPalette, 0);
                bms = BitmapFrame.Create(fcb);
            }
            return bms;
        }

        internal void Undo()
        {
            // The pending step is closed first so the most recent edits are part of what gets
            // undone.
            SaveUndo();
            _undoRedoManager.Undo();
        }

        internal void Redo()
        {
            _undoRedoManager.Redo();
            // After a redo no step is left open, so the pending flag is cleared.
            _bUndoRedoDirty = false;
        }

        /// <summary>
        /// Runs a named menu action on this document only when its tab is the selected one; unknown
        /// names do nothing, and any exception is logged and shown to the user.
        /// </summary>
        internal void DoAction(string action)
        {
            try
            {
                if (!IsSelectedTab())
                {
                    return;
                }

                switch (action)
                {
                    case "FlipSelection":
                        DoFlipSelection();
                        break;
                    case "PrintSetup":
                        PrintSetup();
                        break;
                    case "Print":
                        Print();
                        break;
                    case "Redo":
                        Redo();
                        break;
                    case "Undo":
                        Undo();
                        break;
                    case "Delete":
                        DoDelete();
                        break;
                    case "Cut":
                        DoCut();
                        break;
                    case "Copy":
                        DoCopy();
                        break;
                    case "Paste":
                        DoPaste();
                        break;
                    case "Save":
                        DoFileSave();
                        break;
                    case "SaveAs":
                        DoFileSaveAs();
                        break;
                    case "Close":
                        DoFileClose();
                        break;
                    case "Transform":
                        RunTransformMessage.Publish();
                        break;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Problem running action " + action, ex);
                LayersCanvas.InformUser("There was an error whilst running " + action, ex);
            }
        }

        private void DoFlipSelection()
        {
            CurrentCanvas.FlipSelection();
        }

        private void PrintSetup()
        {
            var psw = new Dialogs.PrintSetupWindow(this);
            psw.ShowDialog();
        }

        /// <summary>
        /// Prints the flattened picture on the printer named in the page layout, or the default
        /// queue when none is named or its lookup fails. The zoom is worked out again after the
        /// dialog with the printable width and height swapped for landscape, and the picture can be
        /// centred on the printable area.
        /// </summary>
        internal void Print()
        {
            try
            {
                PrintDialog pd = new PrintDialog();
                using LocalPrintServer lps = new LocalPrintServer();
                var pq = lps.DefaultPrintQueue;
                try
                {
                    if (_pagelayout.PrinterName != null)
                    {
                        pq = lps.GetPrintQueue(_pagelayout.PrinterName);
                    }
                }
                catch
                {
                }
                if (pq != null)
                {
                    pd.PrintQueue = pq;
                }
                pd.PageRangeSelection = PageRangeSelection.AllPages;
                pd.UserPageRangeEnabled = true;
                pd.PrintTicket.PageOrientation = _pagelayout.Portrait ? PageOrientation.Portrait : PageOrientation.Landscape;
                var zoom = PageLayout.GetZoom(pd.PrintableAreaWidth, pd.PrintableAreaHeight, this, _pagelayout.Zoom, _pagelayout.Portrait);
                var accepted = pd.ShowDialog();
                if (accepted.HasValue && accepted.Value)
                {
                    var pw = _pagelayout.Portrait ? pd.PrintableAreaWidth : pd.PrintableAreaHeight;
                    var ph = !_pagelayout.Portrait ? pd.PrintableAreaWidth : pd.PrintableAreaHeight;
                    zoom = PageLayout.GetZoom(pw, ph, this, _pagelayout.Zoom, pd.PrintTicket.PageOrientation == PageOrientation.Portrait);
                    // Centring example: printable area 800 by 1000, zoom 0.5 and canvas 600 by 480
                    // give an image 300 by 240 placed at (250, 380).
                    Point pp = _pagelayout.Centre ? new Point((pd.PrintableAreaWidth - zoom * Width) / 2.0, (pd.PrintableAreaHeight - zoom * Height) / 2.0) : new Point(0, 0);
                    BitmapFrame bms = FineUndoRedoManager.GetTopFrameForSave(this);

                    DrawingVisual dv = new DrawingVisual();
                    using (DrawingContext dc = dv.RenderOpen())
                    {
                        // The transparent rectangle makes the visual span the whole printable
                        // area, so the image offset is kept on the page.
                        dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, pd.PrintableAreaWidth, pd.PrintableAreaHeight));
                        dc.DrawImage(bms, new Rect(pp, new Size(zoom * Width, zoom * Height)));
                    }
                    XpsDocumentWriter xdw = PrintQueue.CreateXpsDocumentWriter(pd.PrintQueue);
                    PrintTicket pt = new PrintTicket();
                    // For landscape the ticket's media size is set from the printable area;
                    // portrait uses the ticket defaults.
                    if (!_pagelayout.Portrait)
                    {
                        pt.PageMediaSize = new PageMediaSize(pd.PrintableAreaWidth, pd.PrintableAreaHeight);
                    }
                    xdw.Write(dv, pt);
                }
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("Print", ex);
            }
        }

        private void RemoveNonDrawingTools()
        {
            foreach (PainterCanvas pc in Children)
            {
                pc.RemoveNonDrawingTools();
            }
        }

        /// <summary>
        /// Refreshes the undo and redo state and republishes the layer list; called on focus so the
        /// shared UI shows the focused document.
        /// </summary>
        internal void UpdateURGui()
        {
            _undoRedoManager.UpdateURGui();
            LayersMessage.Publish(Children, this._currentLayer);
        }

        public bool HasChanges
        {
            get
            {
                return _undoRedoManager.HasChanges;
            }
        }

        /// <summary>
        /// Returns the clipboard picture, preferring a standard image and then the first frame of
        /// "PNG" data; returns null when neither is present or after reporting an error.
        /// </summary>
        private BitmapFrame FrameFromClip()
        {
            try
            {
                if (Clipboard.ContainsImage())
                {
                    var img = Clipboard.GetImage();
                    return BitmapFrame.Create(img);
                }
                else if (Clipboard.GetDataObject().GetDataPresent("PNG"))
                {
                    var ms = (MemoryStream)Clipboard.GetDataObject().GetData("PNG");
                    var pd = new PngBitmapDecoder(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                    return pd.Frames[0];
                }
            }
            catch (Exception ex)
            {
                logger.Error("Problem getting clipboard image", ex);
                LayersCanvas.InformUser("Problem getting clipboard image", ex);
            }

            return null;
        }

        /// <summary>
        /// Clipboard images ask whether to paste as a new picture, into the current layer as a
        /// selection, or as a new layer. For dropped files, more than one file skips the question
        /// and pastes only the first file as a selection; a single file asks, and New opens every
        /// listed file in its own tab.
        /// </summary>
        private void DoPaste()
        {
            try
            {
                if (Clipboard.ContainsImage() || Clipboard.GetDataObject().GetDataPresent("PNG"))
                {
                    Dialogs.NewOrInPlacePaste.eTypeOfPaste pasteType = AskPasteType();
                    if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Cancel)
                    {
                        return;
                    }
                    if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.New)
                    {
                        DoNewImage(NewImageName, FrameFromClip());
                    }
                    else if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Selection)
                    {
                        var bms = FrameFromClip();
                        SetNewImage(bms);
                        SaveUndo();
                    }
                    else if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Layer)
                    {
                        var bms = FrameFromClip();
                        InsertLayer(bms);
                    }
                }
                else if (Clipboard.ContainsFileDropList())
                {
                    Dialogs.NewOrInPlacePaste.eTypeOfPaste pasteType = Clipboard.GetFileDropList().Count > 1 ? YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Selection : AskPasteType();
                    if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Cancel)
                    {
                        return;
                    }
                    if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Selection)
                    {
                        MemoryStream ms = new MemoryStream(File.ReadAllBytes(Clipboard.GetFileDropList()[0]));
                        var bms = BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                        SetNewImage(bms);
                        SaveUndo();
                    }
                    else if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.Layer)
                    {
                        MemoryStream ms = new MemoryStream(File.ReadAllBytes(Clipboard.GetFileDropList()[0]));
                        var bms = BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
                        InsertLayer(bms);
                    }
                    else if (pasteType == YAPP.Dialogs.NewOrInPlacePaste.eTypeOfPaste.New)
                    {
                        foreach (var s in Clipboard.GetFileDropList())
                        {
                            FileOpen(s, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LayersCanvas.InformUser("Paste", ex);
            }
        }

        /// <summary>
        /// Adds the bitmap to the current layer as an image object, which can enlarge the canvas
        /// first; callers close the step with SaveUndo afterwards.
        /// </summary>
        private void SetNewImage(BitmapFrame bms)
        {
            FitToSizeCheck(bms);
            // Opened after the size check, whose resize closes any pending step with its own.
            StartUndo("Paste");
            YAPP.DrawingObjects.Image image = new YAPP.DrawingObjects.Image(CurrentCanvas, bms, CurrentCanvas.PainterCanvasEnvironment);
            DrawingVisualAdapter dva = new DrawingVisualAdapter(image);
            dva.Draw();
            CurrentCanvas.DrawingObjects.Add(dva);
            CurrentCanvas.ResetClips();
        }

        /// <summary>
        /// With unsaved changes the user may cancel, save or discard; Cancel or a failed save keeps
        /// the tab open, anything else removes it from its TabControl.
        /// </summary>
        private void DoFileClose()
        {
            if (HasChanges)
            {
                var bm = MessageBox.Show("There have been changes to the picture\r\n\r\nDo you want to save the changes before closing?", "Close", MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk);
                if (bm == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (bm == MessageBoxResult.Yes)
                {
                    if (!DoFileSave())
                    {
                        return;
                    }
                }
            }
            TabItem tabItem = null;
            TabControl tc = GetParentTabControl(this, ref tabItem);
            tc.Items.Remove(tabItem);
        }

        private void DoDelete()
        {
            CurrentCanvas.DoDelete();
        }

        private void DoCut()
        {
            CurrentCanvas.DoCut();
        }

        private Dialogs.NewOrInPlacePaste.eTypeOfPaste AskPasteType()
        {
            Dialogs.NewOrInPlacePaste dialog = new Dialogs.NewOrInPlacePaste();
            dialog.ShowDialog();
            return dialog.Choice;
        }

        /// <summary>
        /// Crops every layer to the current selection, clipped to the canvas, as one undo step.
        /// E.g. canvas 600 by 480 and selection at (500, 400) sized 200 by 200 give (500, 400)
        /// sized 100 by 80, so the canvas becomes 100 by 80. No selection, or one fully off the
        /// canvas, changes nothing.
        /// </summary>
        internal void ApplySelectionResize()
        {
            YAPP.SelectionObjects.ISelectionObject selTool;
            DrawingVisualAdapter dva;
            CurrentCanvas.GetSelection(out dva, out selTool);
            if (selTool != null)
            {
                var cr = selTool.SelBounds;
                cr.Intersect(new Rect(0, 0, Width, Height));//a drag can end past the edge; only the part on the canvas is kept
                if (cr.Width > 0 && cr.Height > 0 && !cr.IsEmpty)
                {
                    StartUndo("SelectionResize");
                    Size s = new Size(cr.Width, cr.Height);
                    foreach (PainterCanvas pc in Children)
                    {
                        pc.InternalSelectionResize(cr);
                    }
                    Width = s.Width;
                    Height = s.Height;
                    Zoom(ZoomMessage.GetCurrentChoice());
                    SaveUndo();
                }
            }
        }
        private void DoCopy()
        {
            CurrentCanvas.DoCopy();
        }

        internal PainterCanvas CurrentCanvas
        {
            get
            {
                return _currentLayer;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            UpdateURGui();
        }

        public bool HasCopy
        {
            get
            {
                return CurrentCanvas.HasCopy;
            }
        }
        /// <summary>
        /// Resizes every layer as one undo step, then sets the canvas size and applies the zoom
        /// choice again; onlyCanvas is passed through to each layer.
        /// </summary>
        internal void Resize(Size size, bool onlyCanvas)
        {
            StartUndo("Resize");
            foreach (PainterCanvas pc in Children)
            {
                pc.InternalResize(size, onlyCanvas);
            }
            Width = size.Width;
            Height = size.Height;
            Zoom(ZoomMessage.GetCurrentChoice());
            SaveUndo();
        }

        /// <summary>
        /// Rotates every layer as one undo step; only 90 and 270 swap width and height, so other
        /// angles keep the canvas size.
        /// </summary>
        internal void Rotate(double angle)
        {
            StartUndo("Rotate");
            foreach (PainterCanvas pc in Children)
            {
                pc.Rotate(angle);
            }
            if (angle == 90 || angle == 270)
            {
                double w = Width;
                Width = Height;
                Height = w;
                Zoom(ZoomMessage.GetCurrentChoice());
            }
            SaveUndo();

        }

        internal void DoSelectAllTool()
        {
            CurrentCanvas.DoSelectAllTool();
        }

        internal void DoLiveTransformMessage(LiveTransformMessage message)
        {
            CurrentCanvas.DoLiveTransformMessage(message);
        }

        internal void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CurrentCanvas.DoPreviewMouseDown(sender, e);
        }

        internal void HandleMouseMove(object sender, MouseEventArgs e)
        {
            CurrentCanvas.DoMouseMove(sender, e);
        }

        internal void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            CurrentCanvas.DoMouseUp(sender, e);
        }

        /// <summary>
        /// Losing capture is turned into a left-button mouse-up, so the active tool finishes its
        /// gesture.
        /// </summary>
        internal void HandleLostMouseCapture(object sender, MouseEventArgs e)
        {
            CurrentCanvas.DoMouseUp(sender, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
        }

        internal void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            CurrentCanvas.DoMouseDown(sender, e);
        }

        /// <summary>
        /// Closes the pending step before switching, so edits stay with the layer where they were
        /// made.
        /// </summary>
        internal void SelectLayer(PainterCanvas target)
        {
            SaveUndo();
            if (CurrentCanvas != null)
            {
                CurrentCanvas.ClearNonDrawings();
            }
            _currentLayer = target;
            PublishLayerState();
        }
        public int LayerCount
        {
            get
            {
                return Children.Count;
            }
        }
        /// <summary>
        /// The last remaining layer is never removed. The pending step is closed, then a "Layer
        /// Remove" step is pushed holding the removed layer, and the last child in collection
        /// order, not z-order, becomes current.
        /// </summary>
        internal void RemoveLayer(PainterCanvas target)
        {
            if (LayerCount == 1)
            {
                return;
            }
            if (_bUndoRedoDirty)
            {
                SaveUndo();
            }
            _undoRedoManager.PushStep("Layer Remove", target);
            Children.Remove(target);
            _currentLayer = this.Children[this.Children.Count - 1] as PainterCanvas;
            LayersMessage.Publish(Children, _currentLayer);
        }

        /// <summary>
        /// Swaps z-index with the layer just below the target, meaning the highest z-index lower
        /// than the target's. E.g. with z-indices 0, 1 and 2 and target at 2, the target gets 1 and
        /// the other layer 2. A target already at 0 ends unchanged.
        /// </summary>
        internal void UpLayer(PainterCanvas target)
        {
            int pos = GetZIndex(target);
            var pc = target;
            int max = 0;
            foreach (PainterCanvas pc1 in GetSortedLayers(1))
            {
                var v = GetZIndex(pc1);
                if (max <= v && v < pos)
                {
                    pc = pc1;
                    max = v;
                }
            }
            SetZIndex(target, max);
            SetZIndex(pc, pos);
            LayersMessage.Publish(Children, target);
        }

        /// <summary>
        /// Swaps z-index with the layer just above the target, meaning the lowest z-index higher
        /// than the target's. For the topmost layer no candidate exists, so pc stays the target and
        /// the second SetZIndex puts its original index back.
        /// </summary>
        internal void DownLayer(PainterCanvas target)
        {
            int pos = GetZIndex(target);
            var pc = target;
            int min = 100000;
            foreach (PainterCanvas pc1 in GetSortedLayers(-1))
            {
                var v = GetZIndex(pc1);
                if (min >= v && v > pos)
                {
                    pc = pc1;
                    min = v;
                }
            }
            SetZIndex(target, min);
            SetZIndex(pc, pos);
            LayersMessage.Publish(Children, target);
        }

        /// <summary>
        /// Copies the layers into a list sorted by z-index, ascending when dir is 1 and descending
        /// when dir is -1.
        /// </summary>
        private List<PainterCanvas> GetSortedLayers(int dir)
        {
            List<PainterCanvas> layers = new List<PainterCanvas>();
            foreach (PainterCanvas pc in Children)
            {
                layers.Add(pc);
            }
            layers.Sort(delegate(PainterCanvas pc1, PainterCanvas pc2)
            {
                return dir * (GetZIndex(pc1) - GetZIndex(pc2));
            });
            return layers;
        }

        /// <summary>
        /// Blends the target into the layer just beneath it in z-order using the mode chosen in the
        /// dialog, removes the target and selects the layer below. A bottom layer, or one not among
        /// the children, has nothing under it, so the method returns without change.
        /// </summary>
        internal void MergeLayers(PainterCanvas target)
        {
            if (CurrentCanvas != null)
            {
                CurrentCanvas.ClearNonDrawings();
            }
            try
            {
                List<PainterCanvas> layers = GetSortedLayers(1);
                int p = layers.IndexOf(target);
                // IndexOf gives -1 for a layer not found, so after the decrement both that case
                // and a bottom layer are negative.
                p--;
                if (p < 0)
                {
                    return;
                }
                var layerBelow = layers[p];
                Dialogs.MergeLayers ml = new YAPP.Dialogs.MergeLayers(target.TopFrame, layerBelow.TopFrame);
                ml.Owner = Application.Current.MainWindow;
                var accepted = ml.ShowDialog();
                if (accepted.HasValue && accepted.Value)
                {
                    var bms = WPFUnmanagedImage.BlendFrames(layerBelow.TopFrame, target.TopFrame, ml.Choice);
                    // Removed first, so the step before is closed without the merged pixels and
                    // the merge belongs to the removal's step.
                    RemoveLayer(target);
                    layerBelow.SetNewImage(bms);
                    // Selecting the layer also calls SaveUndo, which closes the step that holds
                    // the merge.
                    SelectLayer(layerBelow);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Problem merging layers", ex);
                LayersCanvas.InformUser("Problem merging layers", ex);
            }
        }

        internal PageLayout PageLayout
        {
            get
            {
                return _pagelayout;
            }
        }

        /// <summary>
        /// Applies a cut of the same selection to every layer, not only the current one.
        /// </summary>
        internal void MultiRealCut(YAPP.SelectionObjects.ISelectionObject selTool)
        {
            foreach (PainterCanvas pc in Children)
            {
                pc.RealCut(selTool);
            }
        }

        internal void PublishLayerState()
        {
            LayersMessage.Publish(Children, this._currentLayer);
        }
    }
}
