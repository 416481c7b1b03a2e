namespace EB.Sparx
{
    /// <summary>Whether the server redeemed a Redeemable.</summary>
    public class RedeemerResult
    {
        public bool redeemed;
    }
}
