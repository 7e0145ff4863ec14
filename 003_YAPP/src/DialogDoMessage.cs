/*
 * Sends dialog requests through the shared event aggregator, each carrying a dialog type and a
 * mode string, such as the Done and Show values defined here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class DialogDoMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public  const string TYPEPARAM = "DialogType";
        public const string MODEPARAM = "Mode";
        public string DialogType
        {
            get
            {
                // Reads the typed dictionary directly, so a message without this key throws
                // KeyNotFoundException instead of returning null.
                return props[TYPEPARAM];
            }
        }
        public string DialogMode
        {
            get
            {
                return props[MODEPARAM];
            }
        }

        /// <summary>
        /// Any strings are accepted; nothing checks the mode against DONEMODE or SHOWMODE.
        /// </summary>
        internal static void Publish(string type, string mode)
        {
            DialogDoMessage msg = new DialogDoMessage();
            msg.Properties[TYPEPARAM] = type;
            msg.Properties[MODEPARAM] = mode;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        public const string DONEMODE = "Done";
        public const string SHOWMODE = "Show";

        private Dictionary<string, string> props = new Dictionary<string, string>();
    }
}
