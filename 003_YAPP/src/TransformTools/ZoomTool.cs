/*
 * Holds only the tool name "Zoom"; the class has no behaviour of its own.
 */
namespace YAPP.TransformTools
{
    public class ZoomTool
    {
        public const string NAME = "Zoom";
    }
}
