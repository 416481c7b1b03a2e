using System.Collections;

namespace EB.Sparx
{
    /// <summary>Where the player is in one tutorial (or branch), as the server keeps it: {id, state}.</summary>
    public class TutorialUserData
    {
        public readonly string Id;
        public readonly global::TutorialManager.TUTORIAL_STATUS State;

        public TutorialUserData(Hashtable data)
        {
            Id = Dot.String("id", data, string.Empty);
            State = (global::TutorialManager.TUTORIAL_STATUS)Dot.Integer("state", data, 0);
        }
    }
}
