namespace EB.Perforce
{
    /// <summary>
    /// Editor-side version control hooks for files the tools write. No Perforce client is
    /// connected here: nothing is checked out or added, and no change list exists.
    /// </summary>
    public static class Perforce
    {
        public class P4Result
        {
            public string stdout = string.Empty;
        }

        public static P4Result P4Checkout(string path, int changeList)
        {
            return new P4Result();
        }

        public static P4Result P4CheckoutDirectory(string path, int changeList)
        {
            return new P4Result();
        }

        public static P4Result P4Add(string path, int changeList)
        {
            return new P4Result();
        }

        /// <summary>
        /// The number of the pending change list with this description, or -1.
        /// </summary>
        public static int GetChangelist(string description)
        {
            return -1;
        }

        /// <summary>
        /// The number of a new change list, or -1 when none could be made.
        /// </summary>
        public static int CreateChangelist(string description)
        {
            return -1;
        }
    }
}
