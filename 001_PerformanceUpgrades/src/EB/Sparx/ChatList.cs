using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>A room's lines, oldest first.</summary>
    public class ChatList : List<ChatItem>
    {
    }
}
