/*
 * Lets the user pick a printer, orientation, centring and zoom for a layers canvas, and previews
 * how the canvas sits on the printable page. The canvas constructor fills the printer list, reads
 * the chosen queue's printable size into _pwidth and _pheight, loads the stored page layout into
 * the controls and draws the preview. The radio, check box, printer and zoom handlers all end in
 * UpdatePos, which rebuilds the preview from those fields and the zoom text held in the combo box.
 * OK copies the choices back to the page layout; the other button closes without saving.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintSetupWindow.xaml
    /// </summary>
    public partial class PrintSetupWindow : Window
    {
        /// <summary>
        /// Only its PrintQueue and the printable area it reports for that queue are used; it is
        /// never shown.
        /// </summary>
        PrintDialog dlg = new PrintDialog();
        LayersCanvas _lc;
        private double _pwidth;
        private double _pheight;

        public PrintSetupWindow()
        {
            InitializeComponent();
        }
        public PrintSetupWindow(LayersCanvas lc)
            : this()
        {
            _lc = lc;
            using LocalPrintServer server = new LocalPrintServer();//its queues keep their own handles
            
            foreach (var p in server.GetPrintQueues())
            {
                int i = PrintersCombo.Items.Add(p);
                // A stored printer name wins; with none stored, the system default queue is
                // preselected.
                if (_lc.PageLayout.PrinterName != null)
                {
                    if (_lc.PageLayout.PrinterName == p.FullName)
                    {
                        PrintersCombo.SelectedIndex = i;
                    }
                }
                else
                {
                    if (p.FullName == LocalPrintServer.GetDefaultPrintQueue().FullName)
                    {
                        PrintersCombo.SelectedIndex = i;
                    }
                }
            }
            PreviewArea.Source = YAPP.UndoRedo.FineUndoRedoManager.GetTopFrameForSave(lc);
            // Falls back to the first queue when no listed queue matched.
            if (PrintersCombo.SelectedItem == null)
            {
                PrintersCombo.SelectedIndex = 0;
            }
            dlg.PrintQueue = PrintersCombo.SelectedItem as PrintQueue;
            _pwidth = dlg.PrintableAreaWidth;
            _pheight = dlg.PrintableAreaHeight;

            PortraitRB.IsChecked = _lc.PageLayout.Portrait;
            CentrePic.IsChecked = _lc.PageLayout.Centre;
            SelectedZoomText = _lc.PageLayout.Zoom;

            UpdatePos();
        }

        private void UpdatePos()
        {
            // Returns early when no canvas was given, as with the parameterless constructor.
            if (_lc == null) return;
            OuterMargin.Width = 300;
            PreviewArea.Width = OuterMargin.Width;

            double previewScale, zoom;

            // The preview box is 300 wide and takes the page's shape: a portrait page with
            // printable area 816 by 1056 gives a height of 300 * 1056 / 816, about 388; landscape
            // swaps the ratio.
            OuterMargin.Height = OuterMargin.Width * (PortraitRB.IsChecked.Value ? _pheight / _pwidth : _pwidth / _pheight);

            // Page units per preview pixel along the side shown horizontally: 816 / 300 = 2.72 for
            // that portrait page, 1056 / 300 in landscape.
            previewScale = (PortraitRB.IsChecked.Value ? _pwidth : _pheight) / OuterMargin.Width;
            //LEFT & TOP

            Canvas.SetLeft(PreviewArea, 0);
            Canvas.SetTop(PreviewArea, 0);
            string zoomS = YAPP.Framework.PageLayout.CalculateZoom(_pwidth, _pheight, _lc, SelectedZoomText, PortraitRB.IsChecked.Value);
            var zoomstr = zoomS.Replace("%", "");
            // If the zoom text is not a number, the preview stays at the origin with the 300 width
            // set above.
            if (!double.TryParse(zoomstr,out zoom))return;
            zoom /= 100;
         
            // A 1000 by 800 canvas at 50% becomes 0.5 * 1000 / 2.72, about 184, by 0.5 * 800 /
            // 2.72, about 147 preview pixels.
            PreviewArea.Width = zoom * _lc.Width / previewScale;
            PreviewArea.Height = zoom * _lc.Height / previewScale;
            if (CentrePic.IsChecked.Value)
            {
                // Centring offsets by half the leftover space, here (300 - 184) / 2 = 58;
                // otherwise the picture stays in the top-left corner.
                Canvas.SetLeft(PreviewArea, (300 - PreviewArea.Width) / 2);
                Canvas.SetTop(PreviewArea, (OuterMargin.Height - PreviewArea.Height)/2);
            }


            OuterMargin.ClipToBounds = true;
            PreviewArea.ClipToBounds = true;
            UpdateLayout();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePos();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePos();
        }

        private void PrintersCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            dlg.PrintQueue = PrintersCombo.SelectedItem as PrintQueue;
            _pwidth =dlg.PrintableAreaWidth;
            _pheight = dlg.PrintableAreaHeight;
            UpdatePos();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _lc.PageLayout.PrinterName = dlg.PrintQueue.FullName;
            _lc.PageLayout.Portrait = PortraitRB.IsChecked.Value;
            _lc.PageLayout.Centre= CentrePic.IsChecked.Value;
            _lc.Printer = dlg.PrintQueue.Name;
            _lc.PageLayout.Zoom = SelectedZoomText;
            this.Close();
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {


            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as ComboBoxItem;
                var s = item.Content as string;
                // Fit modes are not copied into SelectedZoomText; any other item's text is copied
                // before the preview is redrawn.
                if (s == "Page" || s == "Width" || s == "Height")
                {
                    DoZoom();
                }
                else
                {
                    SelectedZoomText = (e.AddedItems[0] as ComboBoxItem).Content as string;
                    DoZoom();
                }
            }
        }

        private void zoomInButton_Click(object sender, RoutedEventArgs e)
        {
            AlterZoom(true);
            DoZoom();
        }
        private void zoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            AlterZoom(false);
            DoZoom();
        }

        private void AlterZoom(bool zoomIn)
        {
            // A fit mode is first turned into the percentage it currently means, so stepping
            // starts from that number.
            if (SelectedZoomText == "Page" || SelectedZoomText == "Width" || SelectedZoomText == "Height")
            {
                string zoomText = YAPP.Framework.PageLayout.CalculateZoom(_pwidth, _pheight, _lc, SelectedZoomText, PortraitRB.IsChecked.Value);
                DoZoom(zoomIn, zoomText);
            }
            else
            {
                DoZoom(zoomIn, SelectedZoomText);
            }
            
        }

        private void DoZoom(bool zoomIn, string zoomText)
        {
            double d;
            if (double.TryParse(zoomText.Replace("%", ""), out d))
            {
                // Steps are 10% of the current value, so in and out do not cancel: 100 goes to
                // 110, then back down to 99.
                if (zoomIn) d *= 1.1;
                else d *=0.9;
                // Math.Round rounds halves to even, so 75 zoomed in gives 82.5 and becomes "82%".
                // Text that does not parse leaves the zoom unchanged.
                SelectedZoomText =Math.Round(d).ToString() + "%";
            }
        }

        public string SelectedZoomText
        {
            get
            {
                return this.comboBox1.Text;
            }
            set
            {
                comboBox1.Text = value;
            }
        }
        private void DoZoom()
        {
            UpdatePos();
        }

        private void CentrePic_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePos();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
