namespace EB.Sparx
{
    /// <summary>The server's states of a tutorial, which are the game's tutorial statuses.</summary>
    public static class TutorialState
    {
        public const global::TutorialManager.TUTORIAL_STATUS NotStarted = global::TutorialManager.TUTORIAL_STATUS.NOT_STARTED;
        public const global::TutorialManager.TUTORIAL_STATUS Completed = global::TutorialManager.TUTORIAL_STATUS.COMPLETED;
    }
}
