/*
 * Holds one set of pen settings as dependency properties: intensity, width, type, shape and color.
 * Their defaults are 10, 5, "Pen", ROUND and black. Because it is a Freezable, callers can
 * CloneCurrentValue a frozen instance to get an editable copy. SelectedDrawingProperty is a
 * property of this same type, and other objects such as the settings window and the tools manager
 * use it to carry a whole params object.
 */
using System.Windows;
using System.Windows.Media;

namespace YAPP.ObjectParams
{
    public class DrawingPenParams : Freezable
    {
        /// <summary>
        /// Registered with a newly built DrawingPenParams as its default, and every object that has
        /// not set the property reads that one instance as its value.
        /// </summary>
        public static readonly DependencyProperty SelectedDrawingProperty =
                                   DependencyProperty.Register("SelectedDrawing", typeof(DrawingPenParams),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   new DrawingPenParams()));
        public double SelectedDrawingIntensity
        {
            get { return (double)GetValue(SelectedDrawingIntensityProperty); }
            set { SetValue(SelectedDrawingIntensityProperty, value); }
        }
        public static readonly DependencyProperty SelectedDrawingIntensityProperty =
                                   DependencyProperty.Register("SelectedDrawingIntensity", typeof(double),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   10.0));
        public double SelectedDrawingWidth
        {
            get { return (double)GetValue(SelectedDrawingWidthProperty); }
            set { SetValue(SelectedDrawingWidthProperty, value); }
        }
        public static readonly DependencyProperty SelectedDrawingWidthProperty =
                                   DependencyProperty.Register("SelectedDrawingWidth", typeof(double),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   5.0));
        /// <summary>
        /// The CLR property is named SelectedDrawingType, but its dependency property is registered
        /// under the name "SelectedType".
        /// </summary>
        public string SelectedDrawingType
        {
            get { return (string)GetValue(SelectedTypeProperty); }
            set { SetValue(SelectedTypeProperty, value); }
        }
        public static readonly DependencyProperty SelectedTypeProperty =
                                   DependencyProperty.Register("SelectedType", typeof(string),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   "Pen"));
        public string SelectedDrawingShape
        {
            get { return (string)GetValue(SelectedDrawingShapeProperty); }
            set { SetValue(SelectedDrawingShapeProperty, value); }
        }
        public static readonly DependencyProperty SelectedDrawingShapeProperty =
                                   DependencyProperty.Register("SelectedDrawingShape", typeof(string),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   ROUND));
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        public static readonly DependencyProperty SelectedColorProperty =
                                   DependencyProperty.Register("SelectedColor", typeof(Color),
                                   typeof(DrawingPenParams), new PropertyMetadata(
                                   Colors.Black));

        /// <summary>
        /// Shape names. The settings dialog stores the combo's text directly, so the shape holds
        /// whatever string that combo shows.
        /// </summary>
        public const string ROUND = "Round";
        public const string SQUARE = "Square";

        /// <summary>
        /// Required by Freezable, which uses this to create the new instance when it clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DrawingPenParams();
        }

        /// <summary>
        /// An exact comparison with "Pen": "Spray", or any other text, gives false. It is a plain
        /// CLR property and raises no change notification.
        /// </summary>
        public bool IsPen  { get { return SelectedDrawingType == "Pen"; } }
    }
}
