/*
 * Paints a clone-brush stroke by copying pixels from a frozen snapshot of the image into a
 * writable target bitmap, at a fixed offset between where the stroke began and the chosen clone
 * point. The constructor records both points. Each MouseMove moves the source-area marker and then
 * calls DoPen, which copies a solid square, or DoSpray, which copies randomly scattered single
 * pixels. Positions that are drawn are kept in a point list that State exposes for saving and
 * restoring. Draw renders the target bitmap from the origin at its pixel size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using YAPP.Framework;

namespace YAPP.DrawingObjects
{
    /// <summary>
    /// Declared unsafe because DoSpray reads and writes the bitmap back buffers through raw byte
    /// pointers.
    /// </summary>
    public unsafe class ClonePaint : IDrawingObject, IDisposable
    {
        public PainterCanvasEnvironment PainterCanvasEnvironment { get; set; }
        /// <summary>
        /// Stroke positions recorded by DoPen and DoSpray; this list is the object's saved state.
        /// </summary>
        private readonly List<Point> _points = new List<Point>();
        private WriteableBitmap _startImage, _target;
        private Point _clonePoint, _startPoint;
        private PainterCanvas _painterCanvas;
        private System.Windows.Shapes.Rectangle _sourceArea;
        
        public ClonePaint(PainterCanvas painterCanvas, MouseButtonEventArgs e, Point clonePoint, BitmapFrame startImage, PainterCanvasEnvironment pce, System.Windows.Shapes.Rectangle sourceArea)
        {
            PainterCanvasEnvironment = pce;
            // The start image is copied into a new WriteableBitmap and frozen, so each stroke
            // samples the picture as it was when the stroke began rather than the pixels written
            // to the target.
            _startImage = new WriteableBitmap(startImage);
            _startImage.Freeze();
            _target = painterCanvas.GetTopCopy();
            _clonePoint = clonePoint;
            _startPoint = e.GetPosition(painterCanvas);
            _painterCanvas = painterCanvas;
            _sourceArea = sourceArea;
        }

        public void MouseMove(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            float pressure = 1;
            if (e.StylusDevice != null)
            {
                pressure = e.StylusDevice.GetStylusPoints(painterCanvas)[0].PressureFactor;
            }
            Point point = e.GetPosition(painterCanvas);
            // Maps the pointer onto the source by adding the clone-point offset. For example,
            // start (100,100), clone point (40,60) and mouse at (110,105) give source (50,65).
            point.Offset(-_startPoint.X + _clonePoint.X, -_startPoint.Y + _clonePoint.Y);
            // The marker is pressure times the brush width plus 2, so width 10 at full pressure
            // gives a 12-pixel square.
            _sourceArea.Width = _sourceArea.Height = pressure * (PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth) + 2;
            Canvas.SetLeft(_sourceArea, point.X);
            Canvas.SetTop(_sourceArea, point.Y);
            if (PainterCanvasEnvironment.SelectedDrawingObject.IsPen)
            {
                DoPen(painterCanvas, e);
            }
            else
            {
                DoSpray(painterCanvas, e);
            }
        }

        public void DoPen(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            float pressure = 1;
            if (e.StylusDevice != null)
            {
                pressure = e.StylusDevice.GetStylusPoints(painterCanvas)[0].PressureFactor;
            }
            Point startpoint = e.GetPosition(painterCanvas);
            if (startpoint.X > _target.PixelWidth || startpoint.Y > _target.PixelHeight || startpoint.X < 0 || startpoint.Y < 0)
            {
                // don't write outside the bitmap
                return;
            }
            // Pressure scales the square: width 10 at pressure 0.5 gives 5. A result of 0, such as
            // width 1 at pressure 0.9, draws nothing.
            int width = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth * pressure);
            if (width <= 0)
            {
                return;
            }
            // Row size in bytes of the target; the buffer holds width rows of that size, enough
            // for a width by width block.
            int stride = _target.PixelWidth * (_target.Format.BitsPerPixel / 8);
            byte[] buffer = new byte[stride * width];

            Point startClone = e.GetPosition(painterCanvas);
            startClone.Offset(-_startPoint.X + _clonePoint.X, -_startPoint.Y + _clonePoint.Y);

            // The whole square must fit inside both bitmaps. If any part of the source square or
            // the destination square falls outside, nothing is copied and the point is not
            // recorded.
            if (startClone.X >= 0 && startClone.Y >= 0 && 
                startClone.X + width < _startImage.PixelWidth && startClone.Y + width < _startImage.PixelHeight &&
                startpoint.X + width < _target.PixelWidth && startpoint.Y + width < _target.PixelHeight)
            {
                _points.Add(startpoint);
                _startImage.CopyPixels(new Int32Rect((int)startClone.X, (int)startClone.Y, width, width), buffer, stride, 0);
                try
                {
                    // Lock and Unlock sit in try/finally so the bitmap is unlocked even if
                    // WritePixels throws.
                    _target.Lock();
                    _target.WritePixels(new Int32Rect((int)startpoint.X, (int)startpoint.Y, width, width), buffer, stride, 0);
                }
                finally
                {
                    _target.Unlock();
                }
            }
        }

        public void DoSpray(PainterCanvas painterCanvas, MouseEventArgs e)
        {
            float pressure = 1;
            if (e.StylusDevice != null)
            {
                pressure = e.StylusDevice.GetStylusPoints(painterCanvas)[0].PressureFactor;
            }
            Point startpoint = e.GetPosition(painterCanvas);
            if (startpoint.X > _target.PixelWidth || startpoint.Y > _target.PixelHeight || startpoint.X < 0 || startpoint.Y < 0)
            {
                // don't write outside the bitmap
                return;
            }
            Point startClone = e.GetPosition(painterCanvas);
            startClone.Offset(-_startPoint.X + _clonePoint.X, -_startPoint.Y + _clonePoint.Y);
            int width = (int)(PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingWidth * pressure);
            if (width <= 0)
            {
                return;
            }
            // Unlike in DoPen, the point is recorded before it is known whether any sprayed pixel
            // lands inside the images.
            _points.Add(startpoint);

            // Locking gives access to the back buffer for the pointer writes below, and it stays
            // locked until the Unlock after the dirty rectangle is added.
            _target.Lock();

            int w = width;
            int h = width;
            if (startpoint.X + w > _target.PixelWidth)
                w = _target.PixelWidth - (int)startpoint.X;
            if (startpoint.Y + h > _target.PixelHeight)
                h = _target.PixelHeight - (int)startpoint.Y;

            // The offsets treat each pixel as four bytes, so both bitmaps are expected in a 32-bit
            // format. The two pointers address the stroke point in the target and the matching
            // clone point in the source.
            byte* pTargetBuffer = (byte*)_target.BackBuffer + _target.BackBufferStride * (int)startpoint.Y + (int)startpoint.X * 4;
            byte* pStartImageBuffer = (byte*)_startImage.BackBuffer + _startImage.BackBufferStride * (int)startClone.Y + (int)startClone.X * 4;

            // The spread is width / 100, so width 10 gives 0.1.
            YAPP.Maths.RandNormal rand = new YAPP.Maths.RandNormal(0.5, width / 100.0);

            // Intensity sets how many samples are taken per move. Each sample draws two values and
            // scales them by the edge pen width, so with pen width 20 a value of 0.5 becomes an
            // offset of 10 pixels.
            for (int i = 0; i < PainterCanvasEnvironment.SelectedDrawingObject.SelectedDrawingIntensity; ++i)
            {
                var x = rand.Next() ;
                var y = rand.Next() ;
                int xx = (int)(x * PainterCanvasEnvironment.SelectedEdgePen.SelectedPenWidth);
                int yy = (int)(y * PainterCanvasEnvironment.SelectedEdgePen.SelectedPenWidth);
                // The pixel must lie inside both the target and the source image.
                if (xx + (int)startpoint.X >= 0 && yy + (int)startpoint.Y >= 0 &&
                    xx + (int)startpoint.X < _target.PixelWidth && yy + (int)startpoint.Y < _target.PixelHeight &&
                    xx + (int)startClone.X >= 0 && yy + (int)startClone.Y >= 0 &&
                    xx + (int)startClone.X < _startImage.PixelWidth && yy + (int)startClone.Y < _startImage.PixelHeight)
                {
                    // Write the Pixel
                    *(pTargetBuffer + _target.BackBufferStride * yy + xx * 4 + 2) = *(pStartImageBuffer + _startImage.BackBufferStride * yy + xx * 4 + 2);
                    *(pTargetBuffer + _target.BackBufferStride * yy + xx * 4 + 1) = *(pStartImageBuffer + _startImage.BackBufferStride * yy + xx * 4 + 1);
                    *(pTargetBuffer + _target.BackBufferStride * yy + xx * 4 + 0) = *(pStartImageBuffer + _startImage.BackBufferStride * yy + xx * 4);
                    *(pTargetBuffer + _target.BackBufferStride * yy + xx * 4 + 3) = *(pStartImageBuffer + _startImage.BackBufferStride * yy + xx * 4 + 3);
                }
            }

            // The whole bitmap is marked dirty, not just the sprayed area.
            _target.AddDirtyRect(new Int32Rect(0, 0, _target.PixelWidth, _target.PixelHeight));
            _target.Unlock();
        }

        public void Draw(DrawingContext drawingContext)
        {
            drawingContext.DrawImage(_target, new Rect(0, 0, _target.PixelWidth, _target.PixelHeight));
        }

        public void MouseDown(PainterCanvas painterCanvas, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Clone strokes report no hit and ignore translation, so they cannot be selected or moved.
        /// </summary>
        public DrawingVisualAdapter.eHitTest DoHitTest(Point point, bool passive)
        {
            return DrawingVisualAdapter.eHitTest.None;
        }

        public TranslateTransform Translate
        {
            set { }
        }

        public object State
        {
            get
            {
                // Returns a new list, so callers cannot change the stored points through it.
                return _points.ToList();
            }
            set
            {
                // The stored points are replaced only when the incoming list differs as a set of
                // coordinates.
                if (HasStateChanged(value))
                {
                    var list = value as List<Point>;
                    _points.Clear();
                    _points.AddRange(list);
                }
            }
        }

        /// <summary>
        /// Counts points in either list that have no equal point in the other, and any such point
        /// means a change. Order and repeats are ignored, so [A, A] and [A] count as unchanged.
        /// </summary>
        public bool HasStateChanged(object p)
        {
            var points = p as List<Point>;
            var count = points.Where(x => _points.Any(x1 => x1.X == x.X && x1.Y == x.Y) == false).Union
                    (_points.Where(x => points.Any(x1 => x1.X == x.X && x1.Y == x.Y) == false)).Count();
            return count > 0;
        }

        public void DrawSelection(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// Drops both bitmap references. The target is frozen first, which leaves it readable but
        /// no longer writable by anything that still holds it.
        /// </summary>
        public void Dispose()
        {
            if (_startImage != null)
            {
                _startImage = null;
            }

            if (_target != null)
            {
                _target.Freeze();
                _target = null;
            }
        }
    }
}
