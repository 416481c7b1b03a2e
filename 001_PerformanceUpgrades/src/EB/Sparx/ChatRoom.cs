using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// A chat room the player is in: {name, type, friendly, with, list}. The type is "global",
    /// "private" (a crew's chat), "activity" (a crew's feed) or "direct" (two friends; with is the
    /// other one). The friendly name is how the game names it (a crew's id for its chat).
    /// </summary>
    public class ChatRoom
    {
        public string name { get; private set; }
        public string type { get; private set; }
        public ChatList list { get; private set; }
        internal string friendlyName { get; private set; }
        internal Id with { get; private set; }

        public ChatRoom(Hashtable data)
        {
            name = Dot.String("name", data, string.Empty);
            type = Dot.String("type", data, string.Empty);
            friendlyName = Dot.String("friendly", data, name);
            with = new Id(Dot.Find("with", data));
            list = new ChatList();
            foreach (object item in Dot.Array("list", data, new ArrayList()))
            {
                list.Add(new ChatItem(item as Hashtable));
            }
        }
    }
}
