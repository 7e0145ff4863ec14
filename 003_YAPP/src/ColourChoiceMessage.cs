/*
 * Carries colour choices in a message whose property bag maps the pen, general and fill colour
 * keys below to WPF Color values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Windows.Media;

namespace YAPP
{
    public class ColourChoiceMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public const string PENCOLOURPARAM = "PenColour";
        public const string COLOURPARAM = "Colour";
        public const string FILLCOLOURPARAM = "FillColour";
        /// <summary>
        /// Values are typed as Color, so anything else written through the non-generic Properties
        /// indexer is rejected with an ArgumentException.
        /// </summary>
        private Dictionary<string, Color> props = new Dictionary<string, Color>();
    }
}
