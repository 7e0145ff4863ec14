/*
 * Publishes status updates through the shared event aggregator: progress start and stop, errors
 * with text, and count updates. Text and Count share the single MsgPARAM slot, so a message holds
 * either a string or an int, depending on which Publish method built it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace YAPP
{
    public class StatusMessage : IMessage
    {
        public const string MsgPARAM = "MsgParam";

        private eMessageType _type;
        public eMessageType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public IDictionary Properties
        {
            get { return props; }
        }

        internal static void Publish(eMessageType type ,string txt)
        {
            StatusMessage msg = new StatusMessage();
            msg.Properties[MsgPARAM] = txt;
            msg.Type = type;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        public string Text
        {
            get
            {
                // Uses as, so a count message yields null here instead of throwing.
                return props[MsgPARAM] as string;
            }
        }

        /// <summary>
        /// Stores an int under the same key Text uses; pair this with the UpdateCount message
        /// types.
        /// </summary>
        internal static void PublishUpdate(eMessageType type, int count)
        {
            StatusMessage msg = new StatusMessage();
            msg.Count = count;
            msg.Type = type;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }

        public int Count
        {
            get
            {
                // The cast throws InvalidCastException on a text message, and KeyNotFoundException
                // if nothing was stored.
                return (int)props[MsgPARAM];
            }
            set
            {
                props[MsgPARAM] = value;
            }
        }

        private Dictionary<string, object> props = new Dictionary<string, object>();

        /// <summary>
        /// The Type property is kept in its own field, not in Properties, so Properties holds only
        /// the text or the count.
        /// </summary>
        public enum eMessageType
        {
            None,
            StartProgress,
            StopProgress,
            ShowError,
            UpdateCountStart,
            UpdateCount,
            UpdateCountComplete
        };
    }
}
