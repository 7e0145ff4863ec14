/*
 * A ScrollViewer for a LayersCanvas that paints a checkerboard behind its content canvas, filling
 * the area the canvas occupies. Scroll bars on both axes appear only when needed. The checkerboard
 * brush is built once and kept in a static field. CreateSelChecker builds a separate brush of
 * faint diagonal lines each time it is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace YAPP
{
    public class MyScrollViewer : ScrollViewer
    {
        private LayersCanvas _lc;
        private MyScrollViewer()
            : base()
        {

        }
        public MyScrollViewer(LayersCanvas pc)
            :this()
        {
            _lc = pc;
            ScrollBarVisibility v = ScrollBarVisibility.Auto;
            this.HorizontalScrollBarVisibility = v;
            this.VerticalScrollBarVisibility = v;
        }
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Expects Content to be a Canvas. The rectangle starts at the canvas's offset and takes
        /// its DesiredSize, so the checkerboard covers exactly the canvas. It is drawn in the
        /// viewer's own render layer, which WPF places beneath child visuals.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Canvas content = this.Content as Canvas;
            Vector v = VisualTreeHelper.GetOffset(content);
            drawingContext.DrawRectangle(checker, null, new Rect(new Point(v.X, v.Y), content.DesiredSize));
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// One static brush shared by every viewer.
        /// </summary>
        static Brush checker = CreateChecker();

        private static Brush CreateChecker()
        {
            DrawingGroup checkerGroup = new DrawingGroup();
            // The tile is 100×100: white, with gray 50×50 squares at the top-left and
            // bottom-right, which makes a 2×2 checker.
            GeometryDrawing whiteRectangle = new GeometryDrawing(Brushes.White, null, new RectangleGeometry(new Rect(0, 0, 100, 100)));
            GeometryDrawing gray = new GeometryDrawing();
            gray.Brush = new SolidColorBrush(Color.FromArgb(255, 0xD3, 0xD3, 0xD3));
            GeometryGroup g = new GeometryGroup();
            g.Children.Add(new RectangleGeometry(new Rect(0, 0, 50, 50)));
            g.Children.Add(new RectangleGeometry(new Rect(50, 50, 50, 50)));
            checkerGroup.Children.Add(whiteRectangle);
            checkerGroup.Children.Add(gray);
            gray.Geometry = g;
            DrawingBrush checkerBrush = new DrawingBrush(checkerGroup);
            checkerBrush.TileMode = TileMode.Tile;
            // The absolute 10×10 viewport shrinks the 100-unit tile to 10 pixels, so each square
            // is drawn 5 pixels wide.
            checkerBrush.Viewport = new Rect(0, 0, 10, 10);
            checkerBrush.ViewportUnits = BrushMappingMode.Absolute;

            return checkerBrush;
        }

        /// <summary>
        /// Each 10×10 tile holds two 0.5-wide diagonals, a white one and a black one, each with
        /// alpha 50 of 255. The black line is shifted by half a unit, so tiling gives paired light
        /// and dark stripes every 10 pixels.
        /// </summary>
        public static Brush CreateSelChecker()
        {
            double size = 0.5;
            
            DrawingGroup checkerGroup = new DrawingGroup();
            GeometryDrawing b1 = new GeometryDrawing(null, 
                new Pen(new SolidColorBrush(Color.FromArgb(50, 0xFF, 0xFF, 0xFF)), size),
                new LineGeometry(new Point(0, 0), new Point(10, 10)));
            GeometryDrawing b2 = new GeometryDrawing(null,
                new Pen(new SolidColorBrush(Color.FromArgb(50, 0, 0, 0)), size),
                new LineGeometry(new Point(size, 0), new Point(10, 10-size)));
            checkerGroup.Children.Add(b1);
            checkerGroup.Children.Add(b2);
          
            DrawingBrush checkerBrush = new DrawingBrush(checkerGroup);
            checkerBrush.TileMode = TileMode.Tile;
            checkerBrush.Viewport = new Rect(0, 0, 10, 10);
            checkerBrush.ViewportUnits = BrushMappingMode.Absolute;

            return checkerBrush;
        }
    }
}
