namespace EB.Sparx
{
    /// <summary>One resource of the player (hc, sc, up, xp, rp, maxcars …): how much and the most it may hold.</summary>
    public class ResourcesType
    {
        public string Name { get; private set; }
        public long Amount { get; internal set; }
        public long Max { get; internal set; }

        public ResourcesType(string name)
        {
            Name = name;
        }
    }
}
