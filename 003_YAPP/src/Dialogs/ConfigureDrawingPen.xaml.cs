/*
 * Edits the pen settings held by DrawingToolsManager.Instance in one reusable window. The static
 * constructor subscribes to DialogDoMessage. A "Show" request for this dialog creates the window
 * the first time, then loads the manager's DrawingPenParams into the controls and shows the window
 * over the main window. Applying the changes runs UpdateValues, which writes the controls into the
 * window's params object. ApplyPropertiesToObject then puts that object back on the manager, and a
 * "Done" message is published. Closing only hides the window, so the same instance serves every
 * later request.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using YAPP.ObjectParams;
using System.ComponentModel;

namespace YAPP.Dialogs
{
    public partial class ConfigureDrawingPen : Window
    {
        #region fields
        /// <summary>
        /// The single shared window; it is created by the first "Show" message and then reused
        /// because closing is turned into hiding.
        /// </summary>
        private static ConfigureDrawingPen _instance;
        /// <summary>
        /// Re-entrance guard for UpdateValues; it is true only while that method is copying control
        /// values into the params.
        /// </summary>
        private bool _updating;
        #endregion

        #region constructors
        public ConfigureDrawingPen()
        {
            InitializeComponent();
            // Sets the intensity control's visibility from whatever the type combo selects after
            // InitializeComponent; with no selection this does nothing.
            UpdateCombo();
            UpdateShapeCombo();
        }

        static ConfigureDrawingPen()
        {
            // A static constructor runs before the first use of any static member, so calling
            // Request sets up this subscription before its own message is published.
            DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>(
                message =>
                {
                    if (message.DialogType == "ConfigureDrawingPen" &&
                        message.DialogMode == "Show")
                    {
                        if (_instance == null)
                            _instance = new ConfigureDrawingPen();

                        // Reloads from the manager on every Show, so a reused window shows current
                        // settings and not edits that were cancelled earlier.
                        _instance.SetPropertiesFromObject(DrawingToolsManager.Instance);

                        _instance.Owner = Application.Current.MainWindow;
                        _instance.Show();
                    }
                });
        }
        #endregion

        #region member methods
        public static void Request()
        {
            DialogDoMessage.Publish("ConfigureDrawingPen", "Show");
        }

        /// <summary>
        /// Makes sure the manager holds a modifiable params object, then pushes the dialog's edited
        /// params onto it and announces completion.
        /// </summary>
        private void Complete()
        {
            DependencyObject source = DrawingToolsManager.Instance;
            Freezable obj = DrawingToolsManager.Instance.SelectedDrawingObject;
            // A frozen Freezable rejects property writes, so it is swapped for an unfrozen copy;
            // the cast assumes the manager's object is a DrawingPenParams.
            if (obj.IsFrozen)
            {
                obj = obj.CloneCurrentValue();
                DrawingToolsManager.Instance.SelectedDrawingObject = (DrawingPenParams)obj;
            }

            ApplyPropertiesToObject(source);
            DialogDoMessage.Publish("ConfigureDrawingPen", "Done");
        }

        private void typeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCombo();
        }

        private void UpdateCombo()
        {
            // Bails out when nothing is selected or the intensity control does not exist yet.
            if (typeComboBox.SelectedValue == null || IntensityControl == null)
                return;

            UpdateCombo(typeComboBox.SelectedValue.ToString());
        }

        private void UpdateCombo(string val)
        {

            // Only "Spray" shows the intensity control and "Pen" hides it; any other value leaves
            // the visibility as it was.
            if (val == "Pen")
                this.IntensityControl.Visibility = System.Windows.Visibility.Collapsed;
            else if (val == "Spray")
                this.IntensityControl.Visibility = System.Windows.Visibility.Visible;

            this.UpdateLayout();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Complete();
            this.Hide();
        }

        /// <summary>
        /// Hides without applying; the controls keep their edits until the next Show reloads them
        /// from the manager.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Copies the params into the controls. UpdateCombo is called directly because assigning an
        /// unchanged SelectedValue raises no SelectionChanged, so visibility would otherwise not be
        /// refreshed.
        /// </summary>
        private void UpdateControls()
        {
            shapeTypeComboBox.SelectedValue = SelectedDrawingObject.SelectedDrawingShape;
            typeComboBox.SelectedValue = SelectedDrawingObject.SelectedDrawingType;
            colorPicker.SelectedColor = SelectedDrawingObject.SelectedColor;
            widthControl.Value = SelectedDrawingObject.SelectedDrawingWidth;
            IntensityValue.Value = SelectedDrawingObject.SelectedDrawingIntensity;
            UpdateCombo(SelectedDrawingObject.SelectedDrawingType);
            UpdateShapeCombo(SelectedDrawingObject.SelectedDrawingShape);
        }

        /// <summary>
        /// Ignores its argument; it only forces a layout pass.
        /// </summary>
        private void UpdateShapeCombo(string shape)
        {
            this.UpdateLayout();
        }

        private void UpdateValues()
        {
            // Returns at once if called again while a copy is in progress.
            if (_updating)
            {
                return;
            }

            try
            {
                _updating = true;
                Freezable obj = SelectedDrawingObject;

                // Edits go to an unfrozen copy when the current object is frozen, because a frozen
                // one cannot be written.
                if (obj.IsFrozen)
                {
                    SelectedDrawingObject = (DrawingPenParams)obj.CloneCurrentValue();
                }

                SelectedDrawingObject.SelectedColor = colorPicker.SelectedColor;
                // An empty up-down control has a null Value; the current setting is kept then.
                SelectedDrawingObject.SelectedDrawingWidth = widthControl.Value ?? SelectedDrawingObject.SelectedDrawingWidth;
                SelectedDrawingObject.SelectedDrawingIntensity = IntensityValue.Value ?? SelectedDrawingObject.SelectedDrawingIntensity;
                // The combos' displayed Text is stored, not SelectedValue, so type and shape hold
                // exactly the shown strings.
                SelectedDrawingObject.SelectedDrawingType = typeComboBox.Text;
                SelectedDrawingObject.SelectedDrawingShape = shapeTypeComboBox.Text;
            }
            finally
            {
                // Cleared in finally so that an exception cannot leave the guard stuck and block
                // every later update.
                _updating = false;
            }
        }

        /// <summary>
        /// Reuses the SelectedDrawingProperty registered by DrawingPenParams; SetValue accepts it
        /// on any DependencyObject, including this window.
        /// </summary>
        public DrawingPenParams SelectedDrawingObject
        {
            get { return (DrawingPenParams)GetValue(DrawingPenParams.SelectedDrawingProperty); }
            set { SetValue(DrawingPenParams.SelectedDrawingProperty, value); }
        }

        /// <summary>
        /// Takes the params value from obj through the same dependency property and then refreshes
        /// the controls.
        /// </summary>
        public void SetPropertiesFromObject(DependencyObject obj)
        {
            SetValue(DrawingPenParams.SelectedDrawingProperty, obj.GetValue(DrawingPenParams.SelectedDrawingProperty));
            UpdateControls();
        }

        /// <summary>
        /// Copies the controls into the params first, so obj receives the edited values.
        /// </summary>
        public void ApplyPropertiesToObject(DependencyObject obj)
        {
            UpdateValues();
            obj.SetValue(DrawingPenParams.SelectedDrawingProperty, this.GetValue(DrawingPenParams.SelectedDrawingProperty));
        }
        #endregion

        #region eventhandlers
        /// <summary>
        /// Applies the changes but keeps the window open.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Complete();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A Window that has closed cannot be shown again, so closing is cancelled and the
            // window hidden, which keeps _instance usable.
            e.Cancel = true;
            this.Hide();
        }

        private void shapeTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateShapeCombo();
        }

        private void UpdateShapeCombo()
        {
            if (shapeTypeComboBox.SelectedValue == null)
                return;

            UpdateShapeCombo(shapeTypeComboBox.SelectedValue.ToString());
        }
        #endregion
    }
}
