using System.Collections;

namespace EB.Sparx
{
    /// <summary>How a crew takes new members, from the crews config's pubTypes (by key): a public crew can be joined at once, others by request.</summary>
    public class AlliancePubType
    {
        public bool isPublic { get; private set; }

        public AlliancePubType(Hashtable data)
        {
            isPublic = Dot.Bool("isPublic", data, false);
        }
    }
}
