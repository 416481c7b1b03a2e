namespace EB.Sparx
{
    /// <summary>A label the store puts on a pricing (e.g. "sale"); on the wire a plain string.</summary>
    public class GameStoreTag
    {
        public readonly string Name;

        public GameStoreTag(string name)
        {
            Name = name;
        }
    }
}
