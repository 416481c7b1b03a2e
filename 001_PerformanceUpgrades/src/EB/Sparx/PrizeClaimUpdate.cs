using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>A box that was claimed and the prizes it gave, as PrizesManager.BoxesClaimed reports them.</summary>
    public class PrizeClaimUpdate
    {
        public readonly PrizeBox Box;
        public readonly List<Prize> Prizes;

        public PrizeClaimUpdate(PrizeBox box, List<Prize> prizes)
        {
            Box = box;
            Prizes = prizes;
        }
    }
}
