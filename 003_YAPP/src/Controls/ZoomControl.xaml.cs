/*
 * A zoom picker made of a combo box of zoom levels and zoom-in and zoom-out buttons. It publishes
 * the chosen level as a ZoomMessage and, once loaded, answers requests for the current choice.
 * Number levels go out bare through CurrentZoom, while Width and Window are first turned into a
 * value by ZoomMessage.PublishReq. The combo box text is the state the handlers share.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace YAPP.Controls
{
    /// <summary>
    /// Interaction logic for ZoomControl.xaml
    /// </summary>
    public partial class ZoomControl : UserControl
    {
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree; this flag keeps the
        /// ZoomMessage subscription from being added twice.
        /// </summary>
        private bool _loaded = false;

        public ZoomControl()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ZoomControl_Loaded);
        }

        private void ZoomControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                _loaded = true;
                // Without the manager or its aggregator no subscription is made, and this control
                // never answers choice requests.
                if (DrawingToolsManager.Instance != null && DrawingToolsManager.Instance.EventAggregator != null)
                    DrawingToolsManager.Instance.EventAggregator.Subscribe<ZoomMessage>((message) =>
                    {
                        // Only messages asking for the current choice are answered; other
                        // ZoomMessages pass through untouched.
                        if (message.IsZoomChoiceReq)
                        {
                            string choice = CurrentZoom;
                            if (choice == "Width" || choice == "Window")
                            {
                                string current = ZoomMessage.PublishReq(choice);
                                message.SetCurrentChoice(current);

                            }
                            else
                                message.SetCurrentChoice(CurrentZoom);
                        }
                    });

            }

        }

        #region Event Handlers

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string choice = (((ComboBoxItem)e.AddedItems[0]).Content as string);
                // Width and Window are resolved to a value and published at once; this branch does
                // not write the combo text.
                if (choice == "Width" || choice == "Window")
                {
                    string current = ZoomMessage.PublishReq(choice);
                    ZoomMessage.Publish(current);

                }
                else
                {
                    // The text is set from the added item before DoZoom reads it through
                    // CurrentZoom, so the published value is the new pick rather than the text
                    // shown before the change.
                    SelectedItemText = ((ComboBoxItem)e.AddedItems[0]).Content as string;
                    DoZoom();
                }
            }
        }

        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            // AlterZoom must run first, because it writes the new percentage into the combo text
            // that DoZoom then publishes.
            AlterZoom(true);
            DoZoom();
        }

        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            AlterZoom(false);
            DoZoom();
        }

        #endregion

        #region Methods

        private void AlterZoom(bool zoomIn)
        {
            if (SelectedItemText == "Width" || SelectedItemText == "Window")
            {
                string current = ZoomMessage.PublishReq(SelectedItemText);
                DoZoom(zoomIn, current);

            }
            else
                DoZoom(zoomIn, CurrentZoom);
        }


        private void DoZoom(bool zoomIn, string zoomText)
        {

            double result;
            // If the text minus its percent sign does not parse, the combo text stays as it was.
            // E.g. 100% zoomed in gives 110%, and 110% zoomed out gives 99%; at 4% a zoom in gives
            // 4.4, which rounds back to 4%.
            if (double.TryParse(zoomText.Replace("%", ""), out result))
            {
                if (zoomIn)
                    result *= 1.1;
                else
                    result *= 0.9;

                SelectedItemText = Math.Round(result) + "%";
            }

        }

        private void DoZoom()
        {
            ZoomMessage.Publish(CurrentZoom);
        }

        #endregion

        #region Properties

        public string SelectedItemText
        {
            get
            {
                return comboBox1.Text;
            }
            set
            {
                comboBox1.Text = value;
            }
        }

        public string CurrentZoom
        {
            get
            {
                // Callers get a bare number or a word, never a "%" sign. Empty or unreadable text
                // (nothing chosen yet) gives 100, since LayersCanvas.Zoom parses what it gets.
                string zoom = SelectedItemText.Replace("%", "");
                double d;
                // E.g. "125%" yields "125", "Window" stays "Window", and "abc" becomes "100".
                return zoom == "Width" || zoom == "Window" || double.TryParse(zoom, out d) ? zoom : "100";
            }
        }
        #endregion
    }
}
