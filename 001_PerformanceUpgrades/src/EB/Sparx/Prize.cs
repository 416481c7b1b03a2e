using System.Collections;

namespace EB.Sparx
{
    /// <summary>One prize a claimed box gave.</summary>
    public class Prize : RedeemerItem
    {
        public Prize(Hashtable data) : base(data)
        {
        }
    }
}
