/*
 * Selection made of several adapters, combined into a single canvas-sized mask bitmap. CreateMap
 * paints a white full-canvas rectangle through each member's selection mask into a Pbgra32 bitmap,
 * giving the union of their selected pixels. It also grows one bounding rectangle from the
 * members' SelBounds. CreateMapFlipped then builds the inverse mask from that bitmap.
 * SelectionMask returns one of the two according to _flipped, and Draw pushes it as an opacity
 * mask before filling the canvas rectangle. Both maps are rebuilt whenever the member set changes:
 * in the constructor, in AddObject and in the State setter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using YAPP.Framework;
using YAPP.UndoRedo;

namespace YAPP.SelectionObjects
{
    public class MultiSelection : ISelectionObject
    {
        /// <summary>
        /// Toggled by FlipSelection; it only decides which prebuilt bitmap SelectionMask returns.
        /// </summary>
        private bool _flipped;
        private Point _startPoint;
        private Point _endPoint;
        private PainterCanvas _painterCanvas;
        /// <summary>
        /// Union mask: non-transparent wherever any member's mask lets white through.
        /// </summary>
        private BitmapSource _wbm;
        /// <summary>
        /// Binary inverse of _wbm, built by CreateMapFlipped.
        /// </summary>
        private BitmapSource _wbmFlipped;

        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }

        private List<DrawingVisualAdapter> _others = new List<DrawingVisualAdapter>();

        public MultiSelection(PainterCanvas painterCanvas, List<DrawingVisualAdapter> others, PainterCanvasEnvironment pce)
        {
            _painterCanvas = painterCanvas;
            PainterCanvasEnvironment = pce;
            // The members are copied into this object's own list rather than keeping the caller's
            // list.
            _others.AddRange(others);
            // Don't want a multiselection in a multiselection
            foreach (DrawingVisualAdapter dva in _others)
            {
                // Flattens the first nested MultiSelection found, so [A, M(B, C), D] becomes [A,
                // D, B, C]. The break is required because the list was just modified, and
                // continuing the foreach would throw.
                if(dva.DrawingObject is MultiSelection)
                {
                    _others.Remove(dva);
                    _others.AddRange(((MultiSelection)dva.DrawingObject)._others);
                    break;
                }
            }

            CreateMap();
        }

        internal void AddObject(DrawingVisualAdapter other)
        {
            _others.Add(other);
            CreateMap();
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
        }

        public void Draw(DrawingContext drawingContext)
        {
            // The mask limits the interior-brush fill and the selection pen to the selected
            // pixels, or to their inverse when flipped.
            drawingContext.PushOpacityMask(SelectionMask);
            drawingContext.DrawRectangle(PainterCanvasEnvironment.InteriorBrush,
                                         DrawingToolsManager.Instance.SelectionDrawingPen,
                                         new Rect(0, 0,
                                                  (int)_painterCanvas.Width,
                                                  (int)_painterCanvas.Height));
        }

        private void CreateMap()
        {
            double t, l, r, b;
            // Bounds start inverted (left at canvas width, right at 0, likewise for top and
            // bottom) so the first member's bounds replace them. With no selection members, the
            // start stays at (Width, Height) and the end at (0, 0).
            l = _painterCanvas.Width;
            r = 0;
            t = _painterCanvas.Height;
            b = 0;

            // The bitmap is rendered at the DPI FineUndoRedoManager.GetDPI reports, with canvas
            // width and height truncated to whole pixels.
            Vector v = FineUndoRedoManager.GetDPI();
            RenderTargetBitmap wbm = new RenderTargetBitmap((int)_painterCanvas.Width,
                                                             (int)_painterCanvas.Height, v.X, v.Y,
                                                             PixelFormats.Pbgra32);

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext ctxWMap = drawingVisual.RenderOpen())
            {
                // A transparent background leaves unselected pixels at alpha 0, which is exactly
                // what CreateMapFlipped tests.
                ctxWMap.DrawRectangle(Brushes.Transparent, null, new Rect(0d, 0d,
                                                                          (int)_painterCanvas.Width,
                                                                          (int)_painterCanvas.Height));

                foreach (DrawingVisualAdapter dva in _others)
                {
                    // Members whose objects are not selection objects add nothing to the mask or
                    // the bounds.
                    ISelectionObject so = dva.DrawingObject as ISelectionObject;
                    if (so != null)
                    {
                        // Each member's mask lets the white through only where that member is
                        // selected, so painting all of them in turn yields their union.
                        ctxWMap.PushOpacityMask(so.SelectionMask);
                        ctxWMap.DrawRectangle(Brushes.White, null, new Rect(0d, 0d,
                                                                            (int)_painterCanvas.Width,
                                                                            (int)_painterCanvas.Height));

                        // Keeps the minimum left and top and the maximum right and bottom. Bounds
                        // of 10..60 by 20..80 and 40..100 by 5..30 give a start of (10, 5) and an
                        // end of (100, 80).
                        if (l > so.SelBounds.Left)
                            l = so.SelBounds.Left;
                        if (t > so.SelBounds.Top)
                            t = so.SelBounds.Top;
                        if (r < so.SelBounds.Right)
                            r = so.SelBounds.Right;
                        if (b < so.SelBounds.Bottom)
                            b = so.SelBounds.Bottom;
                        // Popping after each member keeps masks from nesting, which would turn the
                        // union into an intersection.
                        ctxWMap.Pop();
                    }
                }
            }
            wbm.Render(drawingVisual);
            _wbm = wbm;

            _startPoint = new Point(l, t);
            _endPoint = new Point(r, b);

            // Rebuilt on every CreateMap so the inverse always matches the current union mask.
            CreateMapFlipped();
        }

        private unsafe void CreateMapFlipped()
        {
            WriteableBitmap wbmF = new WriteableBitmap(_wbm.Clone());
            // Lock is required before writing the BackBuffer; AddDirtyRect and Unlock then publish
            // the changes for display.
            wbmF.Lock();
            for (int y = 0; y < wbmF.PixelHeight; y++)
            {
                for (int x = 0; x < wbmF.PixelWidth; x++)
                {
                    // Pbgra32 stores 4 bytes per pixel in B, G, R, A order, and BackBufferStride
                    // accounts for any row padding.
                    byte* ptrToPixel = (byte*)wbmF.BackBuffer + y * wbmF.BackBufferStride + x * 4;

                    // Fully transparent (unselected) pixels become opaque white, and any pixel
                    // with non-zero alpha, even a partial edge, becomes fully transparent, so the
                    // inverse has no soft edges.
                    if (*(ptrToPixel + 3) == 0)
                    {
                        *ptrToPixel = 255;
                        *(ptrToPixel + 1) = 255;
                        *(ptrToPixel + 2) = 255;
                        *(ptrToPixel + 3) = 255;
                    }
                    else
                    {
                        *ptrToPixel = 0;
                        *(ptrToPixel + 1) = 0;
                        *(ptrToPixel + 2) = 0;
                        *(ptrToPixel + 3) = 0;
                    }
                }
            }
            wbmF.AddDirtyRect(new Int32Rect(0, 0, wbmF.PixelWidth, wbmF.PixelHeight));
            wbmF.Unlock();

            // Freezing makes the bitmap immutable, so it can back every ImageBrush handed out
            // later.
            wbmF.Freeze();
            _wbmFlipped = wbmF;
        }

        #region ISelectableDrawingObject Members

        public double Width
        {
            get { return Math.Abs(_startPoint.X - _endPoint.X); }
        }

        public double Height
        {
            get { return Math.Abs(_startPoint.Y - _endPoint.Y); }
        }

        public double Left
        {
            get { return _startPoint.X; }
        }

        public double Top
        {
            get { return _startPoint.Y; }
        }

        #region ISelectableDrawingObject Members

        public Rect SelBounds
        {
            get
            {
                // The union bounds computed by CreateMap, unchanged by flipping.
                return new Rect(_startPoint, _endPoint);
            }
        }

        #endregion

        #endregion

        #region IDrawingObject Members

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        public TranslateTransform Translate
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public object State
        {
            get
            {
                // The getter returns an array snapshot of the members.
                return _others.ToArray();
            }
            set
            {
                _others.Clear();
                // The value must be a DrawingVisualAdapter[] such as the getter returns, or the
                // cast throws. Unlike the constructor, this path does not flatten nested
                // MultiSelections.
                _others.AddRange((DrawingVisualAdapter[])value);
                CreateMap();
            }
        }

        public bool HasStateChanged(object p)
        {
            return true;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        public void FlipSelection()
        {
            // Flipping recomputes nothing; both bitmaps already exist.
            _flipped = !_flipped;
        }

        #endregion

        public ITextableObject TextableObject
        {
            get
            {
                return null;
            }
        }

        #region ISelectionObject Members

        public Brush SelectionMask
        {
            get
            {
                if (!_flipped)
                {
                    // A new brush is created on each call, over the same bitmap.
                    return new ImageBrush(_wbm);
                }
                else
                {
                    return new ImageBrush(_wbmFlipped);
                }
            }
        }

        #endregion

    }
}
