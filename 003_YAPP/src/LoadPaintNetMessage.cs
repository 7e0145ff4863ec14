/*
 * Publishes a message without properties through the shared event aggregator. Only its type
 * signals the request, because Publish sends the IFilter-valued property bag empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using AForge.Imaging.Filters;

namespace YAPP
{
    public class LoadPaintNetMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }


        internal static void Publish()
        {
            LoadPaintNetMessage msg = new LoadPaintNetMessage();
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, IFilter> props = new Dictionary<string, IFilter>();
    }
}
