/*
 * Defines an object-valued property bag and the keys for size, current, rotate and only-canvas
 * settings of a resize request. No Publish helper exists, so senders build the message and fill
 * Properties themselves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class ResizeMessage : IMessage
    {
        public const string SIZEPARAM = "Size";
        public const string CURRENTPARAM = "Current";
        public const string ROTATEPARAM = "Rotate";
        public const string ONLYCANVASPARAM = "OnlyCanvas";
        public IDictionary Properties
        {
            get { return props; }
        }

        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
