using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>The resources a change touched, as ResourcesManager.OnResourceChange hands them out.</summary>
    public class ResourcesStatus
    {
        public List<ResourcesType> Types { get; private set; }

        public ResourcesStatus(List<ResourcesType> types)
        {
            Types = types;
        }
    }
}
