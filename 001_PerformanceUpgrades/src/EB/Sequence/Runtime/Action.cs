namespace EB.Sequence.Runtime
{
    /// <summary>
    /// A step of a sequence: its [Entry] methods start it, its [Property] fields set it up, its
    /// [Variable]s pass values in and out, and its [Trigger]s tell what comes next.
    /// </summary>
    public abstract class Action
    {
        /// <summary>
        /// The component that runs this action; the action's coroutines run on it.
        /// </summary>
        public Component Parent { get; set; }
    }
}
