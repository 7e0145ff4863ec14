/*
 * Publishes undo and redo state through the shared event aggregator. A full message carries the
 * command stack, the current position and the saved point, while a short one carries only a
 * position and counts as a move request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using YAPP.UndoRedo;

namespace YAPP
{
    public class UndoRedoMessage : IMessage
    {
        public IDictionary Properties
        {
            get { return props; }
        }

        public  const string STACKPARAM = "Stack";
        public const string POSITIONPARAM = "Position";
        public const string SAVEDPOINTPARAM = "SavedPoint";
        public bool IsMoveReq
        {
            get
            {
                // A message is a move request exactly when it has no stack, as built by the
                // position-only Publish overload.
                return !props.ContainsKey(STACKPARAM);
            }
        }

        /// <summary>
        /// The list itself is placed in the message, so subscribers see later changes made to it.
        /// </summary>
        internal static void Publish(List<DrawingCommand> stack, int currentPos, int savedPoint)
        {
            UndoRedoMessage msg = new UndoRedoMessage();
            msg.Properties[STACKPARAM] = stack;
            msg.Properties[POSITIONPARAM] = currentPos;
            msg.Properties[SAVEDPOINTPARAM] = savedPoint;
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        /// <summary>
        /// Sends only a position, so IsMoveReq is true for this message.
        /// </summary>
        internal static void Publish(int currentPos)
        {
            UndoRedoMessage msg = new UndoRedoMessage();
            msg.Properties[POSITIONPARAM] = currentPos;            
            DrawingToolsManager.Instance.EventAggregator.Publish(msg);
        }
        private Dictionary<string, object> props = new Dictionary<string, object>();
    }
}
