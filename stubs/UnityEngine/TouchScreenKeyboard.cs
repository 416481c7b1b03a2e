// Stand-in for the Unity engine: the on-screen keyboard. There is no screen to type on: an opened keyboard holds
// the text it was given and stays open.
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7
    }

    public class TouchScreenKeyboard
    {
        TouchScreenKeyboard(string text, TouchScreenKeyboardType type)
        {
            this.text = text ?? "";
            this.type = type;
            active = true;
        }

        public string text { get; set; }

        public TouchScreenKeyboardType type { get; private set; }

        public bool active { get; set; }

        public bool done { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection)
        {
            return new TouchScreenKeyboard(text, keyboardType);
        }
    }
}
