namespace EB.Sparx
{
    /// <summary>Sell quantity of the pricing's item from the inventory, for the pricing's Sell each.</summary>
    public class GameStoreSellOrder
    {
        public readonly GameStorePricing Pricing;
        public readonly int Quantity;

        public GameStoreSellOrder(GameStorePricing pricing, int quantity)
        {
            Pricing = pricing;
            Quantity = quantity;
        }
    }
}
