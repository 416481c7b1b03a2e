namespace EB.Sparx
{
    /// <summary>What a Redeemable is told when it has been dealt with.</summary>
    public class ResultRedeemerResult
    {
        public RedeemerResult result;
    }
}
