using UnityEngine;

namespace EB.Editor
{
    /// <summary>
    /// The track that says which camera the Matinee is seen through.
    /// </summary>
    public class MatineeObserverTrack : MatineeTrack
    {
        public GameObject activeCamera;

        public GameObject GetActiveCamera()
        {
            return activeCamera;
        }
    }
}
