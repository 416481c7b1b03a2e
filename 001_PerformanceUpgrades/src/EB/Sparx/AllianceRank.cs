using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A rank in a crew, from the crews config: {name, value, max, entitlements}. A higher value
    /// is a higher rank; max is how many members may hold it; entitlements name what its holders
    /// may do ("kick", "promote", "demote", "request", "change_msg" …).
    /// </summary>
    public class AllianceRank
    {
        public string name { get; private set; }
        public int value { get; private set; }
        public int max { get; private set; }
        public List<string> entitlements { get; private set; }

        public AllianceRank(Hashtable data)
        {
            name = Dot.String("name", data, string.Empty);
            value = Dot.Integer("value", data, 0);
            max = Dot.Integer("max", data, 0);
            entitlements = Dot.List<string>("entitlements", data, new List<string>());
        }

        public string localizedName
        {
            get { return Localizer.GetString("ID_UI_CREW_RANK_" + name.ToUpper()); }
        }
    }
}
