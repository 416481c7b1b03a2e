using System.Collections;

namespace EB.Sparx
{
    /// <summary>What a crew is created or updated with: pubType is a key of the config's pubTypes, data the crew's emblem.</summary>
    public class AllianceCreateData
    {
        public string name;
        public string tag;
        public string msg;
        public string pubType;
        public Hashtable data;
    }
}
