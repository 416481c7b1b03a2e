namespace EB.Sequence.Runtime
{
    /// <summary>
    /// Whether an action reads a variable or writes it.
    /// </summary>
    public enum Direction
    {
        In,
        Out,
    }
}
