using System.Collections;

namespace EB.Sparx
{
    /// <summary>Buy quantity times with the pricing; the context goes to the server with the order (e.g. {carId}).</summary>
    public class GameStoreBuyOrder
    {
        public readonly GameStorePricing Pricing;
        public readonly int Quantity;
        public readonly Hashtable Context;

        public GameStoreBuyOrder(GameStorePricing pricing, int quantity = 1, Hashtable context = null)
        {
            Pricing = pricing;
            Quantity = quantity;
            Context = context;
        }
    }
}
