/// <summary>A member's crew options screen.</summary>
public class AllianceOptionsMember : Window
{
    public class InitInfo
    {
        /// <summary>Run once the player has left the crew.</summary>
        public EB.Action leaveCallback;
    }
}
