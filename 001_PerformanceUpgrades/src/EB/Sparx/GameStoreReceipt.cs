using System.Collections;

namespace EB.Sparx
{
    /// <summary>The server's record that a one-time item was bought: {pricing, ts} on the wire.</summary>
    public class GameStoreReceipt
    {
        public readonly string PricingID;
        public readonly int Time;

        public GameStoreReceipt(Hashtable data)
        {
            PricingID = Dot.String("pricing", data, null);
            Time = Dot.Integer("ts", data, 0);
        }
    }
}
