/*
 * Builds and broadcasts configuration messages through the shared event aggregator. The eTypes
 * enum has one value, flood fill configuration, which travels with a tolerance colour in an
 * object-valued property bag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Windows.Media;

namespace YAPP
{
    public class ConfigureMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public  const string TYPEPARAM = "Type";
        public const string TOLERANCECOLOURPARAM = "ToleranceColour";
        public enum eTypes {FloodFillConfigure}

        /// <summary>
        /// Sets both keys before publishing, so a subscriber can read the type and the colour
        /// straight from Properties.
        /// </summary>
        internal static void Publish(eTypes eType, Color color)
        {
            ConfigureMessage msg = new ConfigureMessage();
            msg.Properties[ConfigureMessage.TYPEPARAM] = eType;
            msg.Properties[ConfigureMessage.TOLERANCECOLOURPARAM] = color;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
