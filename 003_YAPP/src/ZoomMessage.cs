/*
 * Handles zoom messages through the shared event aggregator in three ways. They announce the
 * current zoom, ask subscribers for the current zoom choice, and send a request whose reply a
 * subscriber writes back into the same message. The request methods read the reply after Publish
 * returns, so they rely on subscribers filling it during that call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class ZoomMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public  const string ZOOMPARAM = "Zoom";
        public const string ZOOMREQPARAM = "ZoomReq";
        public const string ZOOMCHOICEPARAM = "ZoomChoiceReq";

        internal static void Publish(string currentZoom)
        {
            ZoomMessage msg = new ZoomMessage();
            msg.Properties[ZoomMessage.ZOOMPARAM] = currentZoom;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        /// <summary>
        /// Publishes a request marked by a null ZOOMCHOICEPARAM entry; a subscriber can fill it
        /// with SetCurrentChoice.
        /// </summary>
        internal static ZoomMessage GetCurrentChoice()
        {
            ZoomMessage msg = new ZoomMessage();
            msg.Properties[ZoomMessage.ZOOMCHOICEPARAM] = null;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
            // Copies the reply into ZOOMPARAM, so the returned message looks like a normal zoom
            // announcement.
            msg.Properties[ZoomMessage.ZOOMPARAM] = msg.Properties[ZoomMessage.ZOOMCHOICEPARAM];
            if (msg.Properties[ZoomMessage.ZOOMPARAM] == null)
            {
                // Falls back to "100" when no subscriber supplied a choice.
                msg.Properties[ZoomMessage.ZOOMPARAM] = "100";
            }
            // Removing the request key makes IsZoomChoiceReq false on the returned message.
            msg.Properties.Remove(ZoomMessage.ZOOMCHOICEPARAM);
            return msg;
        }
        /// <summary>
        /// Returns the value left under ZOOMREQPARAM after publishing: a subscriber's reply set
        /// with SetRetVal, or the original req if none replied.
        /// </summary>
        internal static string PublishReq(string req)
        {
            ZoomMessage msg = new ZoomMessage();
            msg.Properties[ZOOMREQPARAM] = req;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
            return msg.Properties[ZOOMREQPARAM] as string;
        }

        public string ReqType
        {
            get
            {
                // Throws KeyNotFoundException on messages that are not requests; check IsReq
                // first.
                return props[ZOOMREQPARAM];
            }
        }
        public bool IsReq
        {
            get
            {
                return props.ContainsKey(ZOOMREQPARAM);
            }
        }
        public bool IsZoomChoiceReq
        {
            get
            {
                return props.ContainsKey(ZOOMCHOICEPARAM);
            }
        }
        public bool IsZoom
        {
            get
            {
                return props.ContainsKey(ZOOMPARAM);
            }
        }

        /// <summary>
        /// Overwrites the request key with the reply that PublishReq returns to its caller.
        /// </summary>
        internal void SetRetVal(string p)
        {
            Properties[ZOOMREQPARAM] = p;
        }

        internal void SetCurrentChoice(string p)
        {
            Properties[ZOOMCHOICEPARAM] = p;
        }
        private Dictionary<string, string> props = new Dictionary<string, string>();
    }
}
