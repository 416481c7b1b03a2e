using System.Collections;

namespace PerformanceUpgrades
{
    /// <summary>
    /// The server's answer to combining parts of one rank into a part of the next rank. A missing answer (a
    /// failed call) reads as not complete, for an unknown reason.
    /// </summary>
    public class CombineInventoryPartTransaction
    {
        public enum TransactionFailureReason
        {
            UNKNOWN = 0,
            INSUFFICIENT_PARTS = 1,
            PART_NOT_FOUND = 2
        }

        public CombineInventoryPartTransaction(Hashtable data)
        {
            TransactionComplete = EB.Dot.Bool("transactionComplete", data, false);
            FailReason = (TransactionFailureReason)EB.Dot.Integer("transactionFailureReason", data, 0);
        }

        public EB.SafeBool TransactionComplete { get; private set; }
        public TransactionFailureReason FailReason { get; private set; }
    }
}
