namespace EB.Editor
{
    /// <summary>
    /// One track of a Matinee, holding events along its time line.
    /// </summary>
    public class MatineeTrack
    {
        public MatineeContainer parentContainer;
    }
}
