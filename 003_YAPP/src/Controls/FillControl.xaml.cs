/*
 * Shows the currently selected fill brush as the background of label1 and keeps it current while
 * the control is loaded. On its first Loaded event it subscribes to two messages on the shared
 * DrawingToolsManager event aggregator. Colour choices change either the selected brush or the
 * edge pen's brush before the preview refreshes, and a finished ShapeConfigure dialog only
 * refreshes the preview. The button opens that dialog, so its result comes back through the dialog
 * subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using YAPP.ObjectParams;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for FillControl.xaml
    /// </summary>
    public partial class FillControl : UserControl
    {
        /// <summary>
        /// Set on the first Loaded event and never cleared, so the subscriptions below are made
        /// once for the life of the control.
        /// </summary>
        public bool isLoaded = false;

        public FillControl()
        {
            InitializeComponent();
            // Subscriptions wait for Loaded rather than the constructor, so they happen only once
            // the control is actually shown.
            this.Loaded += new RoutedEventHandler(DoLoaded);

        }

        private void DoLoaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Loaded again each time the control rejoins the visual tree, so without
            // this guard every reload would add another pair of subscriptions and each message
            // would refresh the preview several times.
            if (isLoaded)
                return;

            isLoaded = true;

            if (DrawingToolsManager.Instance != null && DrawingToolsManager.Instance.EventAggregator != null)
            {
                DrawingToolsManager.Instance.EventAggregator.Subscribe<ColourChoiceMessage>(message =>
                {
                    // Messages carrying a "PenColour" entry are ignored entirely, so neither brush
                    // changes and no refresh happens.
                    if (!message.Properties.Contains("PenColour"))
                    {
                        if (message.Properties.Contains("FillColour"))
                        {
                            // A frozen Freezable cannot be modified, so an unfrozen copy replaces
                            // it in the manager before the colour is set, leaving the frozen
                            // original unchanged.
                            if (DrawingToolsManager.Instance.SelectedBrush.IsFrozen)
                                DrawingToolsManager.Instance.SelectedBrush = DrawingToolsManager.Instance.SelectedBrush.CloneCurrentValue() as BrushParams;

                            DrawingToolsManager.Instance.SelectedBrush.SelectedStartColor = (Color)message.Properties["FillColour"];
                        }
                        else //Edge Colour
                        {
                            // The edge branch takes its colour from the "Colour" entry, and both
                            // the pen and its inner brush may be frozen independently, so each is
                            // replaced by an unfrozen copy when needed.
                            if (DrawingToolsManager.Instance.SelectedEdgePen.IsFrozen)
                                DrawingToolsManager.Instance.SelectedEdgePen = DrawingToolsManager.Instance.SelectedEdgePen.CloneCurrentValue() as EdgePenParams;

                            if (DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.IsFrozen)
                                DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush = DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.CloneCurrentValue() as BrushParams;

                            DrawingToolsManager.Instance.SelectedEdgePen.SelectedBrush.SelectedStartColor = (Color)message.Properties["Colour"];
                        }
                        
                        UpdateBrush();
                    }
                });

                DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>(message =>
                {
                    // Only a "Done" result from the ShapeConfigure dialog refreshes the preview,
                    // since that dialog may have replaced the selected brush.
                    if (message.DialogType == "ShapeConfigure")
                    {
                        if (message.DialogMode == "Done")
                        {
                            UpdateBrush();
                        }
                    }
                });
            }

            UpdateBrush();
        }        

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The preview is not updated here; it changes when the dialog reports "Done" through
            // the subscription above.
            Dialogs.ShapeConfigure.Request();
        }

        private void UpdateBrush()
        {
            label1.Background = DrawingToolsManager.Instance.SelectedBrush.FillBrush;
        }        
    }
}
