/// <summary>A crew leader's options screen.</summary>
public class AllianceOptionsLeader : Window
{
    public class InitInfo
    {
        /// <summary>Run once the player has left the crew.</summary>
        public EB.Action leaveCallback;
    }
}
