/*
 * Wraps a file name in a string-valued property bag under FILENAMEPARAM and broadcasts it through
 * the shared event aggregator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class FileOpenMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public const string FILENAMEPARAM = "FileName";

        /// <summary>
        /// Each call creates a new message instance, so subscribers never share the same property
        /// bag.
        /// </summary>
        internal static void Publish(string fileName)
        {
            FileOpenMessage msg = new FileOpenMessage();
            msg.Properties[FILENAMEPARAM] = fileName;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, string> props = new Dictionary<string, string>();
    }
}
