namespace EB.Editor
{
    /// <summary>
    /// Something a Matinee track does at its trigger time: StartEvent runs it, after BindEvent has
    /// tied it to the objects of the playing stage. A Duration below zero means it has no length
    /// of its own.
    /// </summary>
    public abstract class MatineeEvent
    {
        public MatineeTrack track;
        public float triggerTime;

        public float Duration { get; set; }

        public virtual void BindEvent()
        {
        }

        public abstract void StartEvent();
    }
}
