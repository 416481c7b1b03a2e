namespace EB.Sparx
{
    /// <summary>How many of a gacha token the player has.</summary>
    public class GachaTokenCount
    {
        public readonly string Token;
        public readonly int Count;

        public GachaTokenCount(string token, int count)
        {
            Token = token;
            Count = count;
        }
    }
}
