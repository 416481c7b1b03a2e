/*
 * Holds the reticle's particle system, model and renderer groups, which StathamModeController
 * reads after spawning the prefab.
 */
using UnityEngine;

public class StathamTarget : MonoBehaviour
{
    public ParticleSystem _particleSystem;
    public GameObject _target;
    public Renderer[] _targetFill_0;
    public Renderer[] _targetFill_1;
    public Renderer[] _targetFill_2;
    public Renderer[] _blinkingObjects;
}
