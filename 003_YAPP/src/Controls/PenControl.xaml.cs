/*
 * Shows the current drawing pen's colour and drawing type, keeps that display in step with the
 * shared DrawingToolsManager singleton, and writes edits back to its selected drawing object. The
 * constructor fills in the display once. The first Loaded event subscribes to colour-choice
 * messages and to the pen-configuration dialog's completion message, and both refresh the display.
 * The selected drawing object is a Freezable, so each write first swaps a frozen instance for a
 * modifiable clone stored back in the manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using YAPP.Dialogs;
using YAPP.Framework;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for PenControl.xaml
    /// </summary>
    public partial class PenControl : UserControl
    {
        public bool isLoaded = false;

        public PenControl()
        {
            InitializeComponent();

            UpdatePen();

            this.Loaded += new RoutedEventHandler(PenControl_Loaded);
        }

        void PenControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again when the control re-enters the visual tree; the flag
            // stops the two subscriptions from being added a second time.
            if (isLoaded) return;

            isLoaded = true;

            if (DrawingToolsManager.Instance != null && DrawingToolsManager.Instance.EventAggregator != null)
            {
                DrawingToolsManager.Instance.EventAggregator.Subscribe<ColourChoiceMessage>(
                    (message) =>
                    {
                        // DEALING WITH PenColour

                        if (message.Properties.Contains("PenColour"))
                        {
                            System.Windows.Freezable freezable = DrawingToolsManager.Instance.SelectedDrawingObject;
                            // A frozen Freezable throws on modification, so a writable copy
                            // replaces it in the manager before the colour is set.
                            if (freezable.IsFrozen)
                            {
                                freezable = freezable.CloneCurrentValue();
                                DrawingToolsManager.Instance.SelectedDrawingObject = freezable as YAPP.ObjectParams.DrawingPenParams;
                            
                            }

                            DrawingToolsManager.Instance.SelectedDrawingObject.SelectedColor = ((System.Windows.Media.Color)message.Properties["Colour"]);
                            UpdatePen();
                        }
                    });


                DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>(
                (message) =>
                {
                    if (message.DialogType == "ConfigureDrawingPen" && message.DialogMode == "Done")
                    {
                        UpdatePen();
                    }
                });


            }
        }



        private void button1_Click(object sender, RoutedEventArgs e)
        {
            YAPP.Dialogs.ConfigureDrawingPen.Request();
        }


        private void UpdatePen()
        {
            label1.Background = new SolidColorBrush(DrawingToolsManager.Instance.SelectedDrawingObject.SelectedColor);
            // Setting SelectedValue can raise typeComboBox_SelectionChanged, which writes the same
            // type back to the selected object.
            typeComboBox.SelectedValue = DrawingToolsManager.Instance.SelectedDrawingObject.SelectedDrawingType;
            
        }

        private void typeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Freezable drawingPenParam = DrawingToolsManager.Instance.SelectedDrawingObject;
            // Same clone-before-write step as the colour handler, since the manager may still hold
            // a frozen instance.
            if (drawingPenParam.IsFrozen)
            {
                drawingPenParam = drawingPenParam.CloneCurrentValue();
                DrawingToolsManager.Instance.SelectedDrawingObject = (YAPP.ObjectParams.DrawingPenParams)drawingPenParam;
            }

            DrawingToolsManager.Instance.SelectedDrawingObject.SelectedDrawingType = typeComboBox.SelectedValue as string;

        }
    }
}
