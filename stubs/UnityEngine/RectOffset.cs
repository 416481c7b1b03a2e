// Stand-in for the Unity engine (UnityEngine.RectOffset): edge offsets of a GUI style (padding, margins).
namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }
}
