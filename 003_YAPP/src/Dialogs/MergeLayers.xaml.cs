/*
 * Previews the merge layer blended onto the target with a mode picked in a combo box, and reports
 * acceptance through DialogResult. Each selection change re-blends both frames through
 * WPFUnmanagedImage.BlendFrames. Choice turns the selected mode name into a blend function.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using YAPPAddinCore;
using YAPP.TransformObjects;
using System.Reflection;
namespace YAPP.Dialogs
{
    /// <summary>
    /// Previews the blend of two layers before they are merged.
    /// </summary>
    public partial class MergeLayers : Window
    {
        private BitmapFrame _target;
        private BitmapFrame _merge;

        public MergeLayers()
        {
            InitializeComponent();
        }

        public MergeLayers(BitmapFrame merge, BitmapFrame target) : this()
        {
            _merge = merge;
            _target = target;
            // Shows the target unblended until a mode is applied.
            PreviewArea.Source = _target;
            ModesCombo.SelectedValue = "Normal";
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Only this path sets DialogResult to true. The other button closes with it unset.
            this.DialogResult = true;
            this.Close();
        }

        private void ModesCombo_SelectionChanged(object sender , System.Windows.Controls.SelectionChangedEventArgs e )
        {
			PreviewArea.Source = WPFUnmanagedImage.BlendFrames(_target , _merge ,Choice) ;
        }

        public Func<int, int, int> Choice
        {
            get
            {
                if( ModesCombo.SelectedValue!=null) {
                    // Looks up a field of BlendMode whose name equals the selected string, for
                    // example "Normal" gives BlendMode.Normal.
                    FieldInfo field = typeof(BlendMode).GetField(ModesCombo.SelectedValue as string);
                    return field.GetValue(typeof(BlendMode)) as Func<int,int,int>;
                }
                // Falls back to Normal when nothing is selected.
                return BlendMode.Normal;
            }
        }
    }
}
