/*
 * Holds one paint layer as a WPF canvas whose drawing visuals sit in a private VisualCollection,
 * ahead of the ordinary Children, and lets tools, selections and bitmap edits act on it. Mouse
 * events go first to the owning LayersCanvas, which calls back the Do* methods; these pass input
 * to DrawingToolsManager's active tool and open or save undo steps through the owner. The layer's
 * pixels live in an Image adapter built by SetNewImage, and resize, crop, rotate, cut and live
 * filters read the top frame from FineUndoRedoManager, build a new bitmap and replace the contents
 * with it. Selections are ISelectionObject adapters kept in the same collection; copy, cut and
 * move render this canvas through a VisualBrush masked by the selection's SelectionMask. A change
 * is bracketed by StartUndo before it and SaveUndo or RemoveLastUndo after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;
using YAPP.DrawingObjects;
using YAPP.SelectionObjects;
using YAPP.SelectionTools;
using YAPP.UndoRedo;
using log4net;

namespace YAPP
{
    /// <summary>
    /// Its drawing visuals are not in Children; the VisualChildrenCount and GetVisualChild
    /// overrides expose them to WPF so they render and hit-test.
    /// </summary>
    public class PainterCanvas : Canvas
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static and read-only, so every layer shares this brush; it is the selection interior
        /// used while a selection tool is active.
        /// </summary>
        private static readonly Brush FILLCOLOUR = MyScrollViewer.CreateSelChecker();
        /// <summary>
        /// Alpha 0, so a selection given this interior keeps its place but shows no fill.
        /// </summary>
        private static readonly Brush NOFILLCOLOUR = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
        /// <summary>
        /// Created with this canvas as its parent, so each visual added here becomes a visual child
        /// of the canvas; later items render on top of earlier ones.
        /// </summary>
        private readonly VisualCollection _drawingObjects;
        private LayersCanvas _owner;
        private string _layerName;
        /// <summary>
        /// Starts as the shared checker brush; the CurrentSelectionFill setter pushes any new value
        /// into existing selections.
        /// </summary>
        private Brush _currentSelectionFill = FILLCOLOUR;

        /// <summary>
        /// Nearest-neighbour scaling keeps pixels hard-edged when the layer is zoomed instead of
        /// smoothing them.
        /// </summary>
        private PainterCanvas(string layerName)
        {
            _drawingObjects = new VisualCollection(this);
            // Each handler forwards to the owning LayersCanvas, which in turn calls the matching
            // Do* method; only HandleMouseDown does work of its own first.
            PreviewMouseDown += HandlePreviewMouseDown;
            MouseDown += HandleMouseDown;
            MouseMove += HandleMouseMove;
            MouseUp += HandleMouseUp;
            LostMouseCapture += HandleLostMouseCapture;
            // A size change re-clips every visual to the new area through ResetClips.
            SizeChanged += new SizeChangedEventHandler(PainterCanvas_SizeChanged);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            _layerName = layerName;
        }

        internal PainterCanvas(LayersCanvas owner, string layerName)
            : this(layerName)
        {
            _owner = owner;
            // The layer takes the owner's size at creation, so new layers line up with the ones
            // already there.
            Width = owner.Width;
            Height = owner.Height;
        }

        internal PainterCanvasEnvironment PainterCanvasEnvironment
        {
            get
            {
                // A new environment object is built on every read from DrawingToolsManager's
                // current pens, brush, drawing object and tolerance, plus this canvas's selection
                // fill.
                return new PainterCanvasEnvironment(
                    DrawingToolsManager.Instance.SelectionDrawingPen,
                    _currentSelectionFill,
                    DrawingToolsManager.Instance.SelectedBrush,
                    DrawingToolsManager.Instance.SelectedEdgePen,
                    DrawingToolsManager.Instance.SelectedDrawingObject,
                    DrawingToolsManager.Instance.ToleranceColour);
            }
        }

        internal string LayerName
        {
            get { return _layerName; }
            set { _layerName = value; }
        }

        internal Brush CurrentSelectionFill
        {
            get { return _currentSelectionFill; }
            // The foreach casts every item to DrawingVisualAdapter, so the collection must hold
            // only adapters here. Selections whose environment is null are skipped; the rest get
            // the new interior and are redrawn at once.
            set
            {
                _currentSelectionFill = value;
                foreach (DrawingVisualAdapter dv in _drawingObjects)
                {
                    ISelectionObject selObj = dv.DrawingObject as ISelectionObject;
                    if (selObj != null)
                    {
                        if (selObj.PainterCanvasEnvironment != null)
                        {
                            selObj.PainterCanvasEnvironment.InteriorBrush = _currentSelectionFill;
                            dv.Draw();
                        }
                    }
                }
            }
        }

        internal LayersCanvas OwnerLayerCanvas
        {
            get { return _owner; }
            set { _owner = value; }
        }

        public VisualCollection DrawingObjects
        {
            get
            {
                return _drawingObjects;
            }
        }

        internal void AddBackgroundRect(Brush colour)
        {
            // The rectangle is drawn once and appended, so it sits above any visuals already in
            // the collection.
            YAPP.DrawingObjects.Rectangle back = new YAPP.DrawingObjects.Rectangle(this, PainterCanvasEnvironment, colour);
            DrawingVisualAdapter dvRect = new DrawingVisualAdapter(back);
            dvRect.Draw();
            _drawingObjects.Add(dvRect);
        }

        private void PainterCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResetClips();
        }

        /// <summary>
        /// Each DrawingVisual or FrameworkElement is clipped to 0,0,ActualWidth,ActualHeight, e.g.
        /// Rect(0,0,800,600) for an 800x600 layer, so nothing drawn past the layer edge shows;
        /// other visual types are left as they are.
        /// </summary>
        internal void ResetClips()
        {
            foreach (Visual visual in _drawingObjects)
            {
                DrawingVisual dv = visual as DrawingVisual;
                if (dv != null)
                {
                    dv.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    continue;
                }
                FrameworkElement fe = visual as FrameworkElement;
                if (fe != null)
                {
                    fe.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                    continue;
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Gaining focus makes the owner refresh its UpdateURGui state for this layer.
            OwnerLayerCanvas.UpdateURGui();
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Drawing objects take the first indexes and Children follow: with 3 drawing
                // objects and one preview image the count is 4, and index 3 maps to Children[0].
                return _drawingObjects.Count + Children.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _drawingObjects.Count)
            {
                // An index past the drawing objects is shifted down by their count to reach
                // Children.
                if (Children.Count > 0 && index >= _drawingObjects.Count)
                {
                    return Children[index - _drawingObjects.Count];
                }
            }
            return _drawingObjects[index];
        }

        private void HandleLostMouseCapture(object sender, MouseEventArgs e)
        {
            OwnerLayerCanvas.HandleLostMouseCapture(sender, e);
        }

        private void HandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            OwnerLayerCanvas.HandleMouseUp(sender, e);
        }

        internal void DoMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releases the capture taken in AddPointerSelection or AddNewSelection, lets the tool
            // set the cursor and finish its stroke, merges several selections into one, then saves
            // the owner's undo step whether or not a tool was active.
            ReleaseMouseCapture();
            if (DrawingToolsManager.Instance.ActiveTool != null)
            {
                DrawingToolsManager.Instance.ActiveTool.HandleCursor(this, e.GetPosition(this));
                DrawingToolsManager.Instance.ActiveTool.MouseUp(this, e);
            }
            UpdateToMulti();
            OwnerLayerCanvas.SaveUndo();
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            OwnerLayerCanvas.HandleMouseMove(sender, e);
        }

        internal void DoMouseMove(object sender, MouseEventArgs e)
        {
            if (DrawingToolsManager.Instance.ActiveTool != null)
            {
                DrawingToolsManager.Instance.ActiveTool.HandleCursor(this, e.GetPosition(this));
                DrawingToolsManager.Instance.ActiveTool.MouseMove(this, e);
            }
            else
            {
                // With no active tool the cursor falls back to the plain arrow.
                Cursor = Cursors.Arrow;
            }
        }

        private void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OwnerLayerCanvas.HandlePreviewMouseDown(sender, e);
        }

        internal void DoPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left Ctrl over a Text object publishes a TextToolMessage for it and marks the event
            // handled, so the owner never sees this press. Any hit result other than 0 counts, and
            // the loop does not stop, so each overlapping text object is published.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                Point pt = e.GetPosition(this);

                foreach (DrawingVisualAdapter dv in _drawingObjects)
                {
                    Text tb = dv.DrawingObject as Text;
                    if (tb != null)
                    {
                        if (dv.DoHitTest(pt, true) != 0)
                        {
                            TextToolMessage.Publish(dv, this);
                            e.Handled = true;
                        }
                    }
                }
            }

            if (!e.Handled)
            {
                OwnerLayerCanvas.HandleMouseDown(sender, e);
            }
        }

        internal void DoMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DrawingToolsManager.Instance.ActiveTool != null)
            {
                if (DrawingToolsManager.Instance.ActiveTool.Undoable)
                {
                    // The undo step is opened before the tool acts, so its changes land in that
                    // step; DoMouseUp saves it.
                    StartUndo(DrawingToolsManager.Instance.ActiveTool.Label);
                }

                // regionSelectionTool ends up true for selection tools other than the Pointer.
                // These clear the existing selection first, unless LeftCtrl is held, in which case
                // the new selection is added to it.
                bool regionSelectionTool = DrawingToolsManager.Instance.ActiveTool is ISelectionTool;

                if (DrawingToolsManager.Instance.ActiveTool.Label == "Pointer")
                {
                    regionSelectionTool = false;
                }

                if (regionSelectionTool && !Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    ClearNonDrawings();
                }
                // The tool receives the press only after any selection clearing above.
                DrawingToolsManager.Instance.ActiveTool.MouseDown(this, e);
            }
        }

        internal void ClearNonDrawings()
        {
            //remove all dv selections
            //apply the current drawing material accordingly
            if (DrawingToolsManager.Instance.ActiveTool is ISelectionTool)
            {
                CurrentSelectionFill = FILLCOLOUR;
            }
            else
            {
                CurrentSelectionFill = NOFILLCOLOUR;
            }
            RemoveNonDrawingTools();
        }

        internal void RemoveNonDrawingTools()
        {
            // Only the first ISelectionObject is removed. RenderOpen followed by Close empties its
            // content so it draws nothing, and the return straight after Remove stops the foreach
            // from going on over the changed collection.
            foreach (DrawingVisualAdapter dv in _drawingObjects)
            {
                ISelectionObject dvtool = dv.DrawingObject as ISelectionObject;
                if (dvtool != null)
                {
                    DrawingContext dc = dv.RenderOpen();
                    //force an invisible draw
                    dc.Close();
                    _drawingObjects.Remove(dv);
                    return;
                }
            }
        }

        internal void RemoveDrawingObject(Visual visual)
        {
            _drawingObjects.Remove(visual);
            // Re-clipping after a removal keeps every remaining visual bounded to the layer.
            ResetClips();
        }

        internal void SetNewImage(BitmapSource bmf)
        {
            // Freezing makes the bitmap read-only before it is wrapped in the layer image.
            if (bmf.CanFreeze)
            {
                bmf.Freeze();
            }
            // Clearing drops every drawing object, selections included, so the layer ends up as
            // this single image adapter; Children are not touched.
            _drawingObjects.Clear();

            YAPP.DrawingObjects.Image image = new YAPP.DrawingObjects.Image(this, bmf, PainterCanvasEnvironment);
            DrawingVisualAdapter dvImage = new DrawingVisualAdapter(image);
            dvImage.Draw();
            _drawingObjects.Add(dvImage);
            ResetClips();
        }

        internal void AddNewDrawingObject(Visual visual)
        {
            // Appended last, so the new visual renders above all existing drawing objects.
            _drawingObjects.Add(visual);
            ResetClips();
        }

        internal void DoLiveTransformMessage(LiveTransformMessage message)
        {
            // The message drives two phases: IsDone null starts a live filter and sets up a
            // preview; IsDone true commits and false cancels.
            DrawingVisualAdapter dvaPoint;

            if (message.IsDone == null)
            {
                //start of undo chain
                StartUndo("Filter");
                //hide selection hilight when going live
                CurrentSelectionFill = NOFILLCOLOUR;

                //save the current state;
                //the selection rect
                BitmapFrame bfRect = GetSelectedRectangle(out dvaPoint);

                //get the current state of the canvas 
                BitmapFrame bfBase = FineUndoRedoManager.GetTopFrame(this);
                // The caller gets the untouched top frame and a writable copy in message.WBM to
                // preview the filter on; WBM stays null when the copy fails.
                message.TopFrame = bfBase;


                // Only a selection with positive width and height yields a bitmap, so SelObject
                // and SelFrame stay unset otherwise.
                if (bfRect != null)
                {
                    message.SelObject = dvaPoint.DrawingObject as ISelectionObject;
                    message.SelFrame = bfRect;
                    message.SelFrame.Freeze();
                }

                // The top frame is frozen so it stays read-only while the caller works from it.
                bfBase.Freeze();

                //get a copy of the top frame 
                WriteableBitmap wbmTopCopy = GetTopCopy();
                // The preview replaces the drawing objects with a Controls.Image in Children
                // showing the writable copy at its pixel size; the selection adapter, hidden by
                // GetSelectedRectangle, is put back and redrawn.
                if (!message.DontApplyToCanvas && wbmTopCopy != null)
                {
                    System.Windows.Controls.Image preview = new System.Windows.Controls.Image();
                    preview.Source = wbmTopCopy;
                    preview.Width = wbmTopCopy.PixelWidth;
                    preview.Height = wbmTopCopy.PixelHeight;

                    DrawingObjects.Clear();
                    Children.Add(preview);

                    if (dvaPoint != null)
                    {
                        DrawingObjects.Add(dvaPoint);
                        ClearInterior(dvaPoint);
                    }
                }

                message.WBM = wbmTopCopy;

                return;
            }

            //at this point do clear any preview image
            if (Children.Count == 1 && Children[0] is System.Windows.Controls.Image)
            {
                System.Windows.Controls.Image img = Children[0] as System.Windows.Controls.Image;
                img.Source = null;
            }

            DrawingVisualAdapter dvaAlter;
            // Called only to find the selection adapter; the bitmap is discarded, and the call
            // also sets the adapter's Opacity to 0, which the block below restores.
            GetSelectedRectangle(out dvaAlter);
            // On commit, the filtered bitmap becomes the layer image and the undo step opened at
            // the start is saved. On cancel, or with no bitmap to commit, that step is removed
            // instead.
            if (message.IsDone != null && message.IsDone.Value && message.WBM != null)
            {
                Children.Clear();
                DrawingObjects.Clear();

                message.WBM.Freeze();
                SetNewImage(message.WBM);
                OwnerLayerCanvas.SaveUndo();
            }
            else
            {
                Children.Clear();
                DrawingObjects.Clear();

                OwnerLayerCanvas.RemoveLastUndo();
            }

            // The selection is shown again, re-added if the clears above removed it, and given the
            // checker interior back.
            if (dvaAlter != null)
            {
                dvaAlter.Opacity = 1.0;
                if (!DrawingObjects.Contains(dvaAlter))
                {
                    DrawingObjects.Add(dvaAlter);
                }
                CurrentSelectionFill = FILLCOLOUR;
            }
            // The bitmap is frozen where possible and the message lets go of it, so nothing keeps
            // writing to it after this phase.
            if (message.WBM != null)
            {
                if (message.WBM.CanFreeze)
                {
                    message.WBM.Freeze();
                }
                message.WBM = null;
            }
        }

        private void StartUndo(string label)
        {
            // Undo steps are kept by the owning LayersCanvas, not by this layer.
            OwnerLayerCanvas.StartUndo(label);
        }

        internal BitmapFrame TopFrame
        {
            get
            {
                // Every read first removes the first selection object from this layer, then asks
                // FineUndoRedoManager for the frame.
                RemoveNonDrawingTools();
                return FineUndoRedoManager.GetTopFrame(this);
            }
        }

        /// <summary>
        /// Any failure is shown to the user under the caption "Copy" and turns into a null result,
        /// so callers must check for null.
        /// </summary>
        internal WriteableBitmap GetTopCopy()
        {
            try
            {
                return FineUndoRedoManager.GetTopFrameWriteable(this);
            }
            catch (Exception ex)
            {
                InformUser("Copy", ex);
            }
            return null;
        }

        internal void ClearInterior(DrawingVisualAdapter dva)
        {
            // Only redraws the adapter with its current environment.
            dva.Draw();
        }

        /// <summary>
        /// Renders the area under the selection into a bitmap, or returns null with dva set to null
        /// when there is no selection of positive size. Bounds (10,20,30,40) give a 30x40 bitmap
        /// with the brush shifted by (-10,-20) so the selection's corner lands at 0,0; sizes are
        /// truncated to whole pixels. The adapter is left at Opacity 0, so its own drawing is not
        /// captured and the caller must restore it. On a render failure the error is logged, the
        /// selection is cleared and null returned.
        /// </summary>
        internal BitmapFrame GetSelectedRectangle(out DrawingVisualAdapter dva)
        {
            ISelectionObject selTool;
            GetSelection(out dva, out selTool);

            if ((selTool == null) || (selTool.SelBounds.Width <= 0) || (selTool.SelBounds.Height <= 0))
            {
                dva = null;
                return null;
            }
            dva.Opacity = 0;

            try
            {
                Vector vectorDPI = FineUndoRedoManager.GetDPI();

                RenderTargetBitmap rtb = new RenderTargetBitmap((int)selTool.SelBounds.Width, (int)selTool.SelBounds.Height,
                                                                vectorDPI.X, vectorDPI.Y, PixelFormats.Pbgra32);
                DrawingVisual dvShow = new DrawingVisual();
                using (DrawingContext c2 = dvShow.RenderOpen())
                {
                    VisualBrush myBrush = new VisualBrush(this);
                    myBrush.Transform = new TranslateTransform(-selTool.SelBounds.Left, -selTool.SelBounds.Top);

                    c2.DrawRectangle(myBrush, null, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
                }
                rtb.Render(dvShow);
                return BitmapFrame.Create(rtb);

            }
            catch (Exception bex)
            {
                logger.Error("Problem getting selection", bex);
                ClearNonDrawings();
            }
            return null;
        }

        internal bool HasCopy
        {
            get
            {
                DrawingVisualAdapter dva;
                ISelectionObject selTool;
                GetSelection(out dva, out selTool);
                // Uses the same positive-size test as GetSelectedRectangle without rendering
                // anything.
                return (selTool != null && selTool.SelBounds.Width > 0 && selTool.SelBounds.Height > 0);
            }
        }

        /// <summary>
        /// Scans in collection order and stops at the first selection with nonzero width;
        /// zero-width ones are passed over. If none qualifies, selTool is null but dva may still
        /// hold the last adapter scanned, so callers must test both.
        /// </summary>
        internal void GetSelection(out DrawingVisualAdapter dva, out ISelectionObject selTool)
        {
            dva = null;
            selTool = null;
            for (int i = 0; (selTool == null && i < _drawingObjects.Count); i++)
            {
                dva = _drawingObjects[i] as DrawingVisualAdapter;
                if (dva != null)
                {
                    selTool = dva.DrawingObject as ISelectionObject;
                    if (selTool != null)
                    {
                        if (selTool.SelBounds.Width == 0)
                        {
                            selTool = null;
                        }
                    }
                }
            }
        }

        internal bool Contains(DrawingVisualAdapter adapter)
        {
            return _drawingObjects.Contains(adapter);
        }

        internal void AddPointerSelection(DrawingVisualAdapter otherDVA)
        {
            // Null removes the first selection object; otherwise the target is wrapped in a
            // HitSelection adapter added on top. The mouse is captured so a drag keeps reaching
            // this canvas until DoMouseUp releases it, and several selections are merged into one.
            if (otherDVA == null)
            {
                RemoveNonDrawingTools();
                return;
            }
            HitSelection newVisual = new HitSelection(this, otherDVA, PainterCanvasEnvironment);
            DrawingVisualAdapter selAdapter = new DrawingVisualAdapter(newVisual);
            selAdapter.Draw();
            AddNewDrawingObject(selAdapter);
            CaptureMouse();
            UpdateToMulti();
        }

        internal DrawingVisualAdapter GetSingleSelection()
        {
            // Returns the first selection adapter found, whatever its size; any later ones are
            // ignored.
            foreach (DrawingVisualAdapter dva in DrawingObjects)
            {
                if (dva.DrawingObject is ISelectionObject)
                {
                    return dva;
                }
            }
            return null;
        }

        internal void DVAHitTest(Point point)
        {
            bool foundHit = false;
            // Runs from the last item to the first so the topmost visual wins: with 3 items the
            // order is index 2, 1, 0.
            for(int n = _drawingObjects.Count; n > 0; n--)
            {
                DrawingVisualAdapter dvaTemp = _drawingObjects[n - 1] as DrawingVisualAdapter;
                DrawingVisualAdapter.eHitTest hitType = dvaTemp.DoHitTest(point, false);
                if (hitType != DrawingVisualAdapter.eHitTest.None)
                {
                    foundHit = true;
                    // A hit opens a "Move" undo step, passes the adapter and hit type to
                    // DrawingToolsManager, then selects the adapter.
                    StartUndo("Move");
                    DrawingToolsManager.Instance.DoHit(dvaTemp, hitType);
                    AddPointerSelection(dvaTemp);
                    break;
                }
            }

            //No DrawingVisualAdapter hit found so deselect all
            if(!foundHit)
            {
                ClearNonDrawings();
            }
        }
        
        internal void InternalSelectionResize(Rect rect)
        {
            // Crops the layer to rect. Each source row from rect.Top up to rect.Bottom is copied
            // to destination row row - rect.Top, one stride apart: rect (10,20,100,50) copies rows
            // 20..69 into rows 0..49, each 100 pixels wide from x 10.
            BitmapFrame bf = TopFrame;
            WriteableBitmap newBFBitmap = new WriteableBitmap((int)rect.Width, (int)rect.Height,
                                                    bf.DpiX, bf.DpiY, bf.Format, bf.Palette);
            newBFBitmap.Lock();
            for (int row = (int)rect.Top; row < rect.Bottom; row++)
            {
                bf.CopyPixels(new Int32Rect((int)rect.Left, row, (int)rect.Width, 1),
                             newBFBitmap.BackBuffer + newBFBitmap.BackBufferStride * (int)(row - rect.Top),
                             bf.PixelHeight * bf.PixelWidth * 4, bf.PixelWidth * bf.Format.BitsPerPixel / 8);
            }

            // The whole bitmap is marked changed while still locked, and the canvas takes the crop
            // size before the new image is set.
            newBFBitmap.AddDirtyRect(new Int32Rect(0, 0, newBFBitmap.PixelWidth, newBFBitmap.PixelHeight));
            Width = rect.Width;
            Height = rect.Height;

            newBFBitmap.Unlock();
            SetNewImage(newBFBitmap);
        }

        internal void InternalResize(Size size, bool onlyCanvas)
        {
            // False scales the picture to the new size; true keeps the pixels at their scale and
            // only changes the canvas, copying the overlapping top-left area.
            if (!onlyCanvas)
            {
                InternalResize(size);
                return;
            }
            BitmapFrame bf = TopFrame;
            WriteableBitmap newBFBitmap = new WriteableBitmap((int)size.Width, (int)size.Height,
                                                    bf.DpiX, bf.DpiY, bf.Format, bf.Palette);
            newBFBitmap.Lock();
            // The copy area is the smaller of old and new in each direction: 800x600 going to
            // 1000x400 copies 800 pixels across 400 rows.
            double minHeight = this.Height;
            double minWidth = this.Width;
            if (minHeight > size.Height)
            {
                minHeight = size.Height;
            }
            if (minWidth > size.Width)
            {
                minWidth = size.Width;
            }
            for (int row = 0; row < (int)minHeight; row++)
            {
                bf.CopyPixels(new Int32Rect(0, row, (int)minWidth, 1),
                             newBFBitmap.BackBuffer + newBFBitmap.BackBufferStride * row,
                             bf.PixelHeight * bf.PixelWidth * 4, bf.PixelWidth * bf.Format.BitsPerPixel / 8);
            }

            newBFBitmap.AddDirtyRect(new Int32Rect(0, 0, newBFBitmap.PixelWidth, newBFBitmap.PixelHeight));
            Width = size.Width;
            Height = size.Height;

            newBFBitmap.Unlock();
            SetNewImage(newBFBitmap);
        }

        internal void InternalResize(Size size)
        {
            BitmapFrame bf = TopFrame;

            // Scale factors are new size over old size, e.g. 800 to 400 wide gives 0.5; Width and
            // Height must change only after this line, as the factors read the old values.
            TransformedBitmap tbmp = new TransformedBitmap(
                                    bf,
                                    new ScaleTransform(
                                        size.Width / Width,
                                        size.Height / Height));
            this.Width = size.Width;
            this.Height = size.Height;
            SetNewImage(tbmp);
        }

        internal void InsertStartImage(BitmapSource bitmapFrame)
        {
            SetNewImage(bitmapFrame);
        }

        internal void DoSelectAllTool()
        {
            // The first selection object is replaced by a rectangle selection covering the whole
            // laid-out size of the layer.
            RemoveNonDrawingTools();
            RectangleSelection sel = new RectangleSelection(this, this.ActualWidth, this.ActualHeight, PainterCanvasEnvironment);
            DrawingVisualAdapter dv = new DrawingVisualAdapter(sel);
            dv.Draw();
            AddNewDrawingObject(dv);
        }

        /// <summary>
        /// The message is logged and then shown, with operation used as the dialog caption.
        /// </summary>
        private static void InformUser(string operation, Exception ex)
        {
            logger.Debug("There has been a problem performing " + operation + "\r\n\r\n" + ex.Message);
            logger.Debug(operation);
            MessageBox.Show("There has been a problem performing " + operation + "\r\n\r\n" + ex.Message, operation);
        }

        internal void DoDelete()
        {
            // Deletes only a HitSelection: the drawing object it points at and the selection
            // adapter are both removed and any remaining selection is cleared. Other selection
            // types leave the layer unchanged.
            DrawingVisualAdapter dva = null;
            ISelectionObject selTool = null;

            GetSelection(out dva, out selTool);
            if (dva == null || selTool == null)
            {
                return;
            }
            HitSelection hs = selTool as HitSelection;
            if (hs != null)
            {
                if (hs.DrawingVisualAdapter != null)
                {
                    // The undo step is opened here but not saved in this method.
                    StartUndo("Delete");
                    if (_drawingObjects.Contains(hs.DrawingVisualAdapter))
                    {
                        _drawingObjects.Remove(hs.DrawingVisualAdapter);
                        _drawingObjects.Remove(dva);
                        AddPointerSelection(null);
                    }
                }
            }
        }

        internal void DoCut()
        {
            try
            {
                // The selection is copied to the clipboard first, then its adapter is removed
                // before the pixels are cut so its drawing is not part of the result.
                DoCopy();
                DrawingVisualAdapter dva = null;
                ISelectionObject selTool = null;

                GetSelection(out dva, out selTool);
                if (dva == null || selTool == null)
                {
                    return;
                }

                RemoveDrawingObject(dva);
                // Left Shift hands the cut to the owner so it runs across the layers there;
                // otherwise only this layer is cut. Any failure is reported under the caption
                // "Cut".
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    _owner.MultiRealCut(selTool);
                }
                else
                {
                    RealCut(selTool);
                }
            }
            catch (Exception ex)
            {
                InformUser("Cut", ex);
            }
        }

        internal void RealCut(ISelectionObject selTool)
        {
            // Renders the layer at its full Width and Height through the flipped selection mask,
            // then replaces the layer image with the result and saves the undo step.
            StartUndo("Cut");
            Vector vectorDPI = FineUndoRedoManager.GetDPI();

            RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.Width, (int)this.Height,
                                                            vectorDPI.X, vectorDPI.Y, PixelFormats.Pbgra32);
            DrawingVisual dvShow = new DrawingVisual();
            using (DrawingContext c2 = dvShow.RenderOpen())
            {
                // The selection is flipped before its mask is pushed and flipped back after
                // drawing, so it ends in its original state.
                selTool.FlipSelection();
                c2.PushOpacityMask(selTool.SelectionMask);
                VisualBrush myBrush = new VisualBrush(this);
                c2.DrawRectangle(myBrush, null, new Rect(new Point(0,0), new Size(this.Width, this.Height)));
                selTool.FlipSelection();
            }
            rtb.Render(dvShow);
            rtb.Freeze();
            SetNewImage(rtb);
            OwnerLayerCanvas.SaveUndo();
        }

        internal void Rotate(double angle)
        {
            BitmapFrame bf = TopFrame;
            RotateTransform rt = new RotateTransform(angle);
            TransformedBitmap tbmp = new TransformedBitmap(bf, rt);
            // Only exactly 90 or 270 swaps the canvas width and height; any other angle keeps the
            // size.
            if (angle == 90 || angle == 270)
            {
                double temp = this.Width;
                Width = Height;
                Height = temp;
            }
            tbmp.Freeze();
            SetNewImage(tbmp);
        }

        internal void DoCopy()
        {
            DrawingVisualAdapter dva = null;
            try
            {
                ISelectionObject selTool;
                GetSelection(out dva, out selTool);
                if (dva == null || selTool == null)
                {
                    return;
                }
                // The selection adapter is hidden while rendering so its outline is not copied;
                // both the normal path and the catch set Opacity back to 1.
                dva.Opacity = 0;

                Visual rvis = this;
                // Left Shift renders the owning LayersCanvas instead of this layer, copying what
                // all its visuals show under the selection.
                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    rvis = _owner;
                }

                Vector vectorDPI = FineUndoRedoManager.GetDPI();
                
                PresentationSource source = PresentationSource.FromVisual(this);
                Matrix matrix = source.CompositionTarget.TransformToDevice;

                RenderTargetBitmap rtb = new RenderTargetBitmap((int)selTool.SelBounds.Width, (int)selTool.SelBounds.Height,
                                                                vectorDPI.X, vectorDPI.Y, PixelFormats.Pbgra32);
                DrawingVisual dvShow = new DrawingVisual();
                using (DrawingContext c2 = dvShow.RenderOpen())
                {
                    // The translate is pushed before the mask, so the mask is applied in canvas
                    // coordinates and the selection's corner lands at 0,0 in the bitmap.
                    c2.PushTransform(new TranslateTransform(-selTool.SelBounds.Left, -selTool.SelBounds.Top));
                    c2.PushOpacityMask(selTool.SelectionMask);
                    VisualBrush myBrush = new VisualBrush(rvis);
                    c2.DrawRectangle(myBrush, null, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
                }
                rtb.Render(dvShow);
                MemoryStream ms = new MemoryStream();
                using (ms)
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(ms);

                    // The image goes on the clipboard as PNG bytes under the "PNG" format; passing
                    // true asks for the data to stay on the clipboard after the application exits.
                    DataObject data = new DataObject("PNG", ms);
                    Clipboard.Clear();
                    Clipboard.SetDataObject(data, true);
                }
                dva.Opacity = 1;
            }
            catch (Exception ex)
            {
                if (dva != null)
                    dva.Opacity = 1;
                InformUser("Copy", ex);
            }
        }

        internal void FlipSelection()
        {
            // Only the first selection object is flipped and redrawn.
            foreach (DrawingVisualAdapter dv in _drawingObjects)
            {
                if (dv.DrawingObject is ISelectionObject)
                {
                    ((ISelectionObject)dv.DrawingObject).FlipSelection();
                    dv.Draw();
                    return;
                }
            }
        }

        internal Brush SelectionMask
        {
            // The mask of the first selection object, or null when the layer has none.
            get
            {
                foreach (DrawingVisualAdapter dv in _drawingObjects)
                {
                    if (dv.DrawingObject is ISelectionObject)
                    {
                        return ((ISelectionObject)dv.DrawingObject).SelectionMask;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Lifts the selected pixels off the layer so they can be dragged. Returns null for a
        /// missing or zero-size selection, otherwise the adapter holding the lifted piece.
        /// </summary>
        internal DrawingVisualAdapter StartMove(DrawingVisualAdapter dva)
        {
            StartUndo("Move");
            ISelectionObject selTool = dva.DrawingObject as ISelectionObject;

            // A selection with no area has nothing to lift, so zero and negative sizes are rejected.
            if (dva == null || selTool == null || selTool.SelBounds.Width <= 0 || selTool.SelBounds.Height <= 0)
            {
                return null;
            }
            
            // The selection adapter is removed before rendering so its own drawing is not captured
            // in either bitmap below.
            RemoveDrawingObject(dva);
            Vector vectorDPI = FineUndoRedoManager.GetDPI();

            RenderTargetBitmap rtb = new RenderTargetBitmap((int)selTool.SelBounds.Width, (int)selTool.SelBounds.Height,
                                                            vectorDPI.X, vectorDPI.Y, PixelFormats.Pbgra32);
            DrawingVisual dvShow = new DrawingVisual();
            using (DrawingContext dc = dvShow.RenderOpen())
            {
                dc.PushTransform(new TranslateTransform(-selTool.SelBounds.Left, -selTool.SelBounds.Top));
                dc.PushOpacityMask(selTool.SelectionMask);
                VisualBrush myBrush = new VisualBrush(this);
                dc.DrawRectangle(myBrush, null, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
            }
            rtb.Render(dvShow);

            // The piece keeps SelBounds, so it is placed where it was cut from.
            YAPP.DrawingObjects.Image img = new YAPP.DrawingObjects.Image(this, BitmapFrame.Create(rtb),
                PainterCanvasEnvironment, selTool.SelBounds);
            DrawingVisualAdapter backAdapter = new DrawingVisualAdapter(img);

            // The second render covers the whole canvas through the flipped mask and becomes the
            // layer image left behind under the piece.
            rtb = new RenderTargetBitmap((int)this.ActualWidth, (int)this.ActualHeight,
                                                            vectorDPI.X, vectorDPI.Y, PixelFormats.Pbgra32);
            dvShow = new DrawingVisual();
            using (DrawingContext dc = dvShow.RenderOpen())
            {
                selTool.FlipSelection();
                dc.PushOpacityMask(selTool.SelectionMask);
                VisualBrush myBrush = new VisualBrush(this);
                dc.DrawRectangle(myBrush, null, new Rect(new Point(0, 0), new Size(this.ActualWidth, this.ActualHeight)));
                selTool.FlipSelection();
            }
            rtb.Render(dvShow);
            BitmapFrame bf = BitmapFrame.Create(rtb);
            YAPP.DrawingObjects.Image tmpVis = new YAPP.DrawingObjects.Image(this, bf, PainterCanvasEnvironment);
            DrawingVisualAdapter tmpVisAdapter = new DrawingVisualAdapter(tmpVis);
            tmpVisAdapter.Draw();

            backAdapter.Draw();
            // The layer is rebuilt as the left-behind image with the lifted piece on top, which is
            // the adapter returned.
            _drawingObjects.Clear();
            _drawingObjects.Add(tmpVisAdapter);
            _drawingObjects.Add(backAdapter);
            ResetClips();

            return backAdapter;
        }

        internal void ClearDrawingObjects()
        {
            DrawingObjects.Clear();
        }

        internal ITextableObject GetTextableObject()
        {
            // Needs more than one drawing object and a first selection that is a HitSelection
            // holding a textable object; otherwise null.
            if (DrawingObjects.Count > 1 && GetSingleSelection()!=null
                && GetSingleSelection().DrawingObject as HitSelection != null
                && ((HitSelection)GetSingleSelection().DrawingObject).TextableObject != null)
            {
                return ((HitSelection)GetSingleSelection().DrawingObject).TextableObject;
            }
            return null;
        } 

        private void UpdateToMulti()
        {
            // Collects every selection with nonzero width; two or more, such as two HitSelections,
            // are removed and replaced by one MultiSelection adapter added on top. A single
            // selection is left as it is.
            List<DrawingVisualAdapter> tempHitSels = new List<DrawingVisualAdapter>();
            foreach (DrawingVisualAdapter dva in DrawingObjects)
            {
                ISelectionObject dvtoolBounds = dva.DrawingObject as ISelectionObject;
                if (dvtoolBounds != null)
                {
                    if (dvtoolBounds.SelBounds.Width == 0)
                    {
                        dvtoolBounds = null;
                    }
                    else
                    {
                        tempHitSels.Add(dva);
                    }
                }
            }

            if (tempHitSels.Count > 1)
            {
                MultiSelection multiSel = new MultiSelection(this, tempHitSels, PainterCanvasEnvironment);
                foreach (DrawingVisualAdapter dva in tempHitSels)
                {
                    DrawingObjects.Remove(dva);
                }
                DrawingVisualAdapter dvaSel = new DrawingVisualAdapter(multiSel);
                _drawingObjects.Add(dvaSel);
                dvaSel.Draw();
                ResetClips();
            }
        }

        internal void AddNewSelection(DrawingVisualAdapter dva)
        {
            // The mouse is captured so the moves that follow reach this canvas until DoMouseUp
            // releases it.
            _drawingObjects.Add(dva);
            CaptureMouse();
            ResetClips();
        }
    }
}
