/*
 * Lists the drawing's layers and sends the user's layer commands back as LayersMessages. The list
 * is rebuilt, topmost layer first, each time a LayersMessage carrying the layer stack arrives, and
 * the layer the message marks is reselected. Picking a row publishes a selection; the buttons
 * publish removal, merge, move up and move down for the selected layer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using YAPP.Framework;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for LayersWindow.xaml
    /// </summary>
    public partial class LayersWindow : Window
    {
        private bool _refreshing;//set while the list is rebuilt, so showing the current layer does not select it again
        public LayersWindow()
        {
            // Declared before Subscribe so the lambda captures the variable; it is then assigned
            // the returned subscription, which lets the handler remove itself.
            ISubscription<LayersMessage> _sub = null;
            InitializeComponent();
            _sub = DrawingToolsManager.Instance.EventAggregator.Subscribe<LayersMessage>((message) => HandleLayersMessage(_sub, message));
            

        }


        private void HandleLayersMessage(ISubscription<LayersMessage> _sub, LayersMessage message)
        {
            if (!message.IsStack)
                return;


            // Once the window is closed or hidden, the next stack message ends the subscription;
            // nothing here subscribes again.
            if (!IsVisible)
            {
                DrawingToolsManager.Instance.EventAggregator.UnSubscribe<LayersMessage>(_sub);
                return;
            }

            UIElementCollection stack = message.Properties["Stack"] as UIElementCollection;
            PainterCanvas sel = message.Properties["Position"] as PainterCanvas;

            _refreshing = true;
            // Clearing the source first also clears the selection; _refreshing keeps that change
            // and the reselection below from being published.
            listView1.ItemsSource = null;

            List<LayerInfo> list = new List<LayerInfo>();

            foreach (PainterCanvas pc in stack)
                list.Add(new LayerInfo(pc));

            // Sorting uses LayerInfo.CompareTo, which puts the higher ZIndex first: layers at
            // ZIndex 2 and 0 are listed as 2, then 0.
            list.Sort();

            listView1.ItemsSource = list;

            if (sel != null)
                listView1.SelectedItem = list.Find(li => li.PC == sel);
            _refreshing = false;

        }


        private class LayerInfo : IComparable
        {
            public PainterCanvas PC { get; set; }

            public string LayerName {
                get
                {
                    return PC.LayerName;
                }
            }

            public LayerInfo(PainterCanvas pc)
            {
                PC = pc;
            }

            #region IComparable Members

            /// <summary>
            /// Subtracts this layer's ZIndex from the other's, so a negative result means this
            /// layer is higher and sorts earlier; a null or non-LayerInfo argument makes this item
            /// sort after it.
            /// </summary>
            public int CompareTo(object obj)
            {
                LayerInfo li = obj as LayerInfo;
                if (li == null)
                    return 1;

                return Canvas.GetZIndex(li.PC) - Canvas.GetZIndex(PC);
            }

            #endregion
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every button does nothing without a selection and publishes the layer's
            // PainterCanvas, not the list item. Only the user's own pick selects a layer.
            if (!_refreshing && listView1.SelectedItem != null)
                LayersMessage.PublishSelection(((LayerInfo)listView1.SelectedItem).PC);
        }

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
                LayersMessage.PublishRemoval(((LayerInfo)listView1.SelectedItem).PC);
        }

        private void merge_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
                LayersMessage.PublishMerge(((LayerInfo)listView1.SelectedItem).PC);
        }

        private void doUp_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
                LayersMessage.PublishUp(((LayerInfo)listView1.SelectedItem).PC);
        }

        private void doDown_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
                LayersMessage.PublishDown(((LayerInfo)listView1.SelectedItem).PC);
        }
    }
}
