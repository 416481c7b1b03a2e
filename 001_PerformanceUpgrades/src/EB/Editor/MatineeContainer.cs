using System.Collections.Generic;
using UnityEngine;

namespace EB.Editor
{
    /// <summary>
    /// A Matinee: its tracks, its length in seconds, the stage object it plays on and the camera
    /// controller it drives.
    /// </summary>
    public class MatineeContainer
    {
        public List<MatineeTrack> trackList = new List<MatineeTrack>();
        public float duration;
        public MatineeCameraController cameraController;

        public GameObject CurrentStage { get; set; }

        public MatineeTrack GetTrack(int index)
        {
            return trackList[index];
        }
    }
}
