using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// One line in a chat room: {ts (posix seconds), uid, naid, name, text, attributes, url}.
    /// filtered is the text as the server let it through; naid is the sending player, not valid
    /// for lines the server writes itself (activity); attributes carry extras such as "atag"
    /// (crew tag), "aut" (title) or "eventName"; callToActionUrl is a link the line offers.
    /// </summary>
    public class ChatItem
    {
        public int ts { get; private set; }
        public Id uid { get; private set; }
        public Id naid { get; private set; }
        public string name { get; private set; }
        public string filtered { get; private set; }
        public Hashtable attributes { get; private set; }
        public string callToActionUrl { get; private set; }

        public ChatItem(Hashtable data)
        {
            ts = Dot.Integer("ts", data, 0);
            uid = new Id(Dot.Find("uid", data));
            naid = new Id(Dot.Find("naid", data));
            name = Dot.String("name", data, string.Empty);
            filtered = Dot.String("text", data, string.Empty);
            attributes = Dot.Object("attributes", data, new Hashtable());
            callToActionUrl = Dot.String("url", data, string.Empty);
        }
    }
}
