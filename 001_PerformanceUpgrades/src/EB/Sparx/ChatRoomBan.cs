using System.Collections;

namespace EB.Sparx
{
    /// <summary>A ban from the rooms of one type: {type, expiry (posix seconds, 0 for ever)}; lifted once the server takes it back.</summary>
    public class ChatRoomBan
    {
        public string type { get; private set; }
        public int expiry { get; private set; }
        internal bool lifted { get; set; }

        public ChatRoomBan(Hashtable data)
        {
            type = Dot.String("type", data, string.Empty);
            expiry = Dot.Integer("expiry", data, 0);
        }

        public bool IsPermanent()
        {
            return expiry == 0;
        }

        public bool IsBanActive()
        {
            return !lifted && (IsPermanent() || expiry > Time.Now);
        }
    }
}
