/*
 * Shows the currently selected font's family name in a label that is itself rendered in that font,
 * and refreshes it when a font chooser reports it is done. The constructor fills the label right
 * away. On the first Loaded event the control subscribes to DialogDoMessage through the shared
 * DrawingToolsManager event aggregator. The button only requests the chooser; the label changes
 * only when a message with type "FontChooser" and mode "Done" arrives.
 */
using System;
using System.Windows.Controls;
using YAPP.Framework;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for FontControl.xaml
    /// </summary>
    public partial class FontControl : UserControl
    {
        public bool isLoaded = false;

        public FontControl()
        {
            InitializeComponent();
            UpdateFont();
            Loaded += DoLoaded;
        }

        private void DoLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when the control is re-added to the
            // visual tree, so this flag keeps a second subscription from being registered.
            if (isLoaded)
            {
                return;
            }

            isLoaded = true;

            if (DrawingToolsManager.Instance != null &&
                DrawingToolsManager.Instance.EventAggregator != null)
            {
                DrawingToolsManager.Instance.EventAggregator.Subscribe<DialogDoMessage>((message) =>
                {
                    // Both strings must match exactly, so other dialogs or other modes of the
                    // chooser leave the label unchanged.
                    if (message.DialogType == "FontChooser" && message.DialogMode == "Done")
                    {
                        UpdateFont();
                    }
                });
            }
        }

        private void button1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FontDialogSample.FontChooser.Request();
        }

        private void UpdateFont()
        {
            // The family's Source string becomes the visible text, while the family, stretch,
            // style and weight make the label preview that font.
            label1.Content = DrawingToolsManager.Instance.SelectedFont.SelectedFontFamily.Source;
            label1.FontFamily = DrawingToolsManager.Instance.SelectedFont.SelectedFontFamily;
            label1.FontStretch = DrawingToolsManager.Instance.SelectedFont.SelectedFontStretch;
            label1.FontStyle = DrawingToolsManager.Instance.SelectedFont.SelectedFontStyle;
            label1.FontWeight = DrawingToolsManager.Instance.SelectedFont.SelectedFontWeight;
        }
    }
}
