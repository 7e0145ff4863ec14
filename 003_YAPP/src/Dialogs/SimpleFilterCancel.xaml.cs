/*
 * Shows a wait dialog that closes itself in response to status messages published through the
 * shared event aggregator. An UpdateCountComplete message closes it with a true result, a
 * ShowError message closes it with false, and the cancel button closes it with false. The
 * subscription is removed when the window closes, or on the first message that arrives while it is
 * hidden.
 */
using System;
using System.Windows;
using YAPP.Framework;

namespace YAPP.Dialogs
{
    public partial class SimpleFilterCancel : Window
    {
        ISubscription<StatusMessage> sub;
        public SimpleFilterCancel()
        {
            InitializeComponent();
            sub = DrawingToolsManager.Instance.EventAggregator.Subscribe<StatusMessage>((StatusMessage message) =>
                {
                    // The handler does its checks on the window's dispatcher thread, because
                    // DialogResult and Close must be used from the thread that owns the window.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (this.IsVisible)
                        {
                            if (message.Type == StatusMessage.eMessageType.UpdateCountComplete)
                            {
                                this.DialogResult = true;
                                this.Close();
                            }
                            else if (message.Type == StatusMessage.eMessageType.ShowError)
                            {
                                this.DialogResult = false;
                                this.Close();
                            }
                        }
                        else
                        {
                            DrawingToolsManager.Instance.EventAggregator.UnSubscribe(sub);
                        }
                    }));
                }
            );
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown as a modal dialog also closes it, which then
            // runs Window_Closed.
            this.DialogResult = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            DrawingToolsManager.Instance.EventAggregator.UnSubscribe(sub);
        }
    }
}
