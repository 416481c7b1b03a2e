// Stand-in for the Unity engine: UnityEngine.TextAsset, a text file loaded through Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] _bytes = new byte[0];

        public TextAsset() { }

        internal TextAsset(string name, byte[] bytes)
        {
            _name = name;
            _bytes = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }

        public byte[] bytes { get { return _bytes; } }

        public override string ToString() { return text; }
    }
}
