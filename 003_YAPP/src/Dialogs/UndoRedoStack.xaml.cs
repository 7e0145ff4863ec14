/*
 * Shows the drawing command history and lets the user jump within it. The window subscribes to
 * UndoRedoMessage and rebuilds the list from each message's Stack, Position and SavedPoint. When
 * the user picks an item, the index is published back. The _setup flag stops the rebuild's own
 * selection change from being published.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using YAPP.UndoRedo;
using YAPP.Framework;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for UndoRedoStack.xaml
    /// </summary>
    public partial class UndoRedoStack : Window
    {
        /// <summary>
        /// True only while the subscription callback rebuilds the list.
        /// </summary>
        bool _setup;
        public UndoRedoStack()
        {
            ISubscription<UndoRedoMessage> _sub = null;
            InitializeComponent();
            _sub = YAPP.DrawingToolsManager.Instance.EventAggregator.Subscribe<UndoRedoMessage>(message =>
           {
               if (!IsVisible)
               {
                   // Unsubscribes lazily, on the first message after the window is hidden; _sub is
                   // captured by the lambda and set once Subscribe returns.
                   YAPP.DrawingToolsManager.Instance.EventAggregator.UnSubscribe<UndoRedoMessage>(_sub);
                   return;
               }

               if (message.IsMoveReq)
                   return;

                _setup = true;

                List<DrawingCommand> stack = message.Properties["Stack"] as List<DrawingCommand>;
                int index = (int)message.Properties["Position"];
                int savedPoint = (int)message.Properties["SavedPoint"];

                // refresh the controls stack, ready to display changes
                listView1.Items.Clear();
                
                foreach (DrawingCommand unit in stack)
                {
                    ListViewItem item = new ListViewItem();
                    item.Content = unit;
                
                    // Add returns the new item's index, so the item at SavedPoint is highlighted.
                    // For example, SavedPoint 2 colours the third item.
                    if (savedPoint == listView1.Items.Add(item))

                        item.Background = Brushes.LightGreen;
                }

                // Selects the item before Position. For example, Position 3 selects index 2, and
                // Position 0 gives -1, which clears the selection.
                listView1.SelectedIndex = index-1;
                _setup = false;
           });
        }

        private void listView1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(!_setup)
                UndoRedoMessage.Publish(listView1.SelectedIndex);
        }
    }
}
