/*
 * Defines three transform messages sent through the shared event aggregator. RunTransformMessage
 * carries nothing and only signals a run, TransformConfigUpdateMessage carries a live flag, and
 * LiveTransformMessage is a mutable bag of canvas frames, selection and bitmap data that typed
 * properties read and write. Its getters differ on missing keys: some return null or false and
 * others throw.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using YAPP.SelectionObjects;

namespace YAPP
{
    public class RunTransformMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        /// <summary>
        /// Sends an empty message; the bool-valued bag is never filled here, so only the message
        /// type carries meaning.
        /// </summary>
        internal static void Publish()
        {
            RunTransformMessage msg = new RunTransformMessage();
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, bool> props = new Dictionary<string, bool>();
    }
    /// <summary>
    /// Tells subscribers whether transform configuration should apply live, with the flag stored as
    /// a bool under TYPEPARAM.
    /// </summary>
    public class TransformConfigUpdateMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public const string TYPEPARAM = "Type";

        public bool IsLive
        {
            get
            {
                // The generic indexer throws KeyNotFoundException if the message was built without
                // calling Publish.
                return props[TYPEPARAM];
            }
        }
        internal static void Publish(bool live)
        {
            TransformConfigUpdateMessage msg = new TransformConfigUpdateMessage();
            msg.Properties[TYPEPARAM] = live;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        private Dictionary<string, bool> props = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Typed setters and getters share one object-valued dictionary, so a value written under one
    /// key is read back with a cast. A wrong type there throws InvalidCastException.
    /// </summary>
    public class LiveTransformMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }
        public  const string GETCANVASFORLIVE = "GetCanvasForLive";
        public const string TOPFRAMEPARAM = "TopFrame";
        public const string SELFRAMEPARAM = "SelFrame";
        public const string SELBOUNDSPARAM = "SelBounds";
        public const string WBMPARAM = "WBM";
        public const string ISDONEPARAM = "IsDone";
        public const string DONTAPPLYTOCANVASPARAM = "DontApplyToCanvas";
        /// <summary>
        /// Stored under SELBOUNDSPARAM, not a key of its own. The getter throws
        /// KeyNotFoundException until a value is set.
        /// </summary>
        public ISelectionObject SelObject
        {
            get
            {
                return (ISelectionObject)props[SELBOUNDSPARAM];
            }
            set
            {
                props[SELBOUNDSPARAM] = value;
            }
        }

        public System.Windows.Media.Imaging.BitmapFrame SelFrame
        {
            get
            {
                // Returns null when the key is absent, unlike TopFrame and WBM, which throw
                // KeyNotFoundException.
                return (System.Windows.Media.Imaging.BitmapFrame)((props.ContainsKey(SELFRAMEPARAM)) ? props[SELFRAMEPARAM] : null);
            }
            set
            {
                props[SELFRAMEPARAM] = value;
            }
        }
        public System.Windows.Media.Imaging.WriteableBitmap WBM
        {
            get
            {
                return (System.Windows.Media.Imaging.WriteableBitmap)props[WBMPARAM];
            }
            set
            {
                props[WBMPARAM] = value;
            }
        }
        public System.Windows.Media.Imaging.BitmapFrame TopFrame
        {
            get
            {
                return (System.Windows.Media.Imaging.BitmapFrame)props[TOPFRAMEPARAM];
            }
            set
            {
                props[TOPFRAMEPARAM] = value;
            }
        }

        public bool? IsDone
        {
            get
            {
                // Three states: null when never set, otherwise the stored true or false.
                return (bool?)((props.ContainsKey(ISDONEPARAM)) ? props[ISDONEPARAM] : null);
            }
            set
            {
                props[ISDONEPARAM] = value;
            }
        }

        public bool DontApplyToCanvas
        {
            get
            {
                // Defaults to false when the key is absent. The short circuit keeps the cast from
                // running on a missing entry.
                return props.ContainsKey(DONTAPPLYTOCANVASPARAM) && (bool)props[DONTAPPLYTOCANVASPARAM];
            }
            set
            {
                props[DONTAPPLYTOCANVASPARAM] = value;
            }
        }
        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
