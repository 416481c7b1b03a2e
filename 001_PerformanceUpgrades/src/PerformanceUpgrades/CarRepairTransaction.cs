using System.Collections;

namespace PerformanceUpgrades
{
    /// <summary>
    /// The server's answer to buying or hurrying a car's repair, with the car's record as the server now keeps it
    /// (the same record as the login's "cars" entries).
    /// </summary>
    public class CarRepairTransaction
    {
        public enum TransactionFailureReason
        {
            UNKNOWN = 0,
            INSUFFICIENT_NON_HARD_CURRENCY = 1,
            INSUFFICIENT_HARD_CURRENCY = 2,
            REPAIR_NOT_FOUND = 5,
            NEEDS_MECHANIC = 6
        }

        public CarRepairTransaction(Hashtable data)
        {
            TransactionComplete = EB.Dot.Bool("transactionComplete", data, false);
            FailReason = (TransactionFailureReason)EB.Dot.Integer("transactionFailureReason", data, 0);
            UpdatedCarRecord = EB.Dot.Object("car", data, null);
        }

        public EB.SafeBool TransactionComplete { get; private set; }
        public TransactionFailureReason FailReason { get; private set; }
        public Hashtable UpdatedCarRecord { get; private set; }
    }
}
