using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>What a pick from a gacha box drew.</summary>
    public class GachaPickResult
    {
        public List<RedeemerItem> Items { get; private set; }

        public GachaPickResult(List<RedeemerItem> items)
        {
            Items = items;
        }
    }
}
