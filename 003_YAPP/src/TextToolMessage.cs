/*
 * Sends text tool messages through the shared event aggregator. A full message carries the drawing
 * visual adapter and the canvas, and an empty message signals that text editing is done.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class TextToolMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public const string DVAPARAM = "DVA";
        public const string CANVASPARAM = "Canvas";

        internal static void PublishDone()
        {
            TextToolMessage msg = new TextToolMessage();
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        /// <summary>
        /// An empty property bag marks a done message, so any message with entries counts as a
        /// regular one.
        /// </summary>
        internal bool IsDoneMessage
        {
            get
            {
                return (props.Count == 0);
            }
            
        }

        /// <summary>
        /// Always adds both keys, so this message is never taken for a done message.
        /// </summary>
        internal static void Publish(DrawingVisualAdapter dva, PainterCanvas painterCanvas)
        {
            TextToolMessage msg = new TextToolMessage();
            msg.Properties[TextToolMessage.DVAPARAM] = dva;
            msg.Properties[TextToolMessage.CANVASPARAM] = painterCanvas;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        private Dictionary<string, object> props = new Dictionary<string, object>();

    }
}
