/*
 * Carries layer-panel events over the shared event aggregator as a string-keyed property bag. The
 * list form stores the layer collection and the current layer. Each request form stores a single
 * layer under the key that names its action. The static helpers build a fresh message for every
 * publish, so a message never carries keys from an earlier one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Windows.Controls;

namespace YAPP
{
    /// <summary>
    /// Either the layer list with the selected layer, or a request naming one layer to select,
    /// remove, merge or move; each flag tells whether its key is set.
    /// </summary>
    public class LayersMessage : IMessage
    {
        /// <summary>
        /// Returns the private dictionary itself, not a copy, so writes through it change this
        /// message; the helpers below fill messages this way.
        /// </summary>
        public IDictionary Properties
        {
            get { return props; }
        }

        public const string STACKPARAM = "Stack";
        public const string POSITIONPARAM = "Position";
        public const string SELECTIONPARAM = "Selection";
        public const string REMOVALPARAM = "Removal";
        public const string MERGEPARAM = "Merge";
        public const string UPPARAM = "Up";
        public const string DOWNPARAM = "Down";

        public bool IsStack { get { return props.ContainsKey(STACKPARAM); } }
        public bool IsSelection { get { return props.ContainsKey(SELECTIONPARAM); } }
        public bool IsRemoval { get { return props.ContainsKey(REMOVALPARAM); } }
        public bool IsMerge { get { return props.ContainsKey(MERGEPARAM); } }
        public bool IsUp { get { return props.ContainsKey(UPPARAM); } }
        public bool IsDown { get { return props.ContainsKey(DOWNPARAM); } }

        /// <summary>
        /// The current layer goes under POSITIONPARAM, which has no Is flag, so a list message is
        /// recognised by IsStack alone and its receiver reads both keys.
        /// </summary>
        internal static void Publish(UIElementCollection stack, PainterCanvas position)
        {
            LayersMessage msg = new LayersMessage();
            msg.Properties[STACKPARAM] = stack;
            msg.Properties[POSITIONPARAM] = position;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        internal static void PublishSelection(PainterCanvas layer) { Publish(SELECTIONPARAM, layer); }
        internal static void PublishRemoval(PainterCanvas layer) { Publish(REMOVALPARAM, layer); }
        internal static void PublishMerge(PainterCanvas layer) { Publish(MERGEPARAM, layer); }
        internal static void PublishUp(PainterCanvas layer) { Publish(UPPARAM, layer); }
        internal static void PublishDown(PainterCanvas layer) { Publish(DOWNPARAM, layer); }

        /// <summary>
        /// Because each call builds a new message holding one key, exactly one Is flag is true on a
        /// request; for example, PublishUp sets only IsUp.
        /// </summary>
        private static void Publish(string key, PainterCanvas layer)
        {
            LayersMessage msg = new LayersMessage();
            msg.Properties[key] = layer;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
