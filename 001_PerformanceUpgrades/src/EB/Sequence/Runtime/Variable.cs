namespace EB.Sequence.Runtime
{
    /// <summary>
    /// A value that sequence steps share. Null stands for a variable nothing is linked to: it reads
    /// null and drops what is written to it.
    /// </summary>
    public abstract class Variable
    {
        public static readonly Variable Null = new NullVariable();

        public abstract object Value { get; set; }

        private class NullVariable : Variable
        {
            public override object Value
            {
                get { return null; }
                set { }
            }
        }
    }
}
