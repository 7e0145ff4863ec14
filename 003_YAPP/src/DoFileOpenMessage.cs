/*
 * Publishes a single file name through the shared event aggregator, stored under FILENAMEPARAM in
 * a string-valued property bag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class DoFileOpenMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public const string FILENAMEPARAM = "FileName";

        /// <summary>
        /// The name is stored as given, with no check for null or an empty string.
        /// </summary>
        internal static void Publish(string fileName)
        {
            DoFileOpenMessage msg = new DoFileOpenMessage();
            msg.Properties[FILENAMEPARAM] = fileName;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, string> props = new Dictionary<string, string>();
    }
}
