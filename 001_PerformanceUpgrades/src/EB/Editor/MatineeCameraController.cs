using UnityEngine;

namespace EB.Editor
{
    /// <summary>
    /// What a Matinee's camera looks at and how far it is rolled, in degrees.
    /// </summary>
    public class MatineeCameraController
    {
        public GameObject LookAtTarget;
        public float Roll;
    }
}
