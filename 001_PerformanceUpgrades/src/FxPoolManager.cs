using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out instances of the particle and trail effects by asset name (prefabs under
/// "Prefab_Fx/"). An effect whose prefab is missing comes back with a null Instance.
/// </summary>
public class FxPoolManager : MonoBehaviour
{
    private const string FX_PATH = "Prefab_Fx/";

    public class FxData
    {
        public GameObject Instance;
        public ParticleSystem ParticleSystemComponent;

        /// <summary>
        /// The instance's particle systems (itself and its children) that emit.
        /// </summary>
        public List<ParticleSystem> EnabledParticles = new List<ParticleSystem>();

        /// <summary>
        /// Called when the instance goes back to the pool.
        /// </summary>
        public EB.Action<FxData> _onRelease;
    }

    private static FxPoolManager _instance;

    private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

    public static FxPoolManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("FxPoolManager").AddComponent<FxPoolManager>();
            }
            return _instance;
        }
    }

    public FxData GetFxInstance(string assetName)
    {
        GameObject prefab;
        if (!_prefabs.TryGetValue(assetName, out prefab))
        {
            prefab = EB.Assets.Load<GameObject>(FX_PATH + assetName);
            _prefabs[assetName] = prefab;
        }

        FxData data = new FxData();
        if (prefab == null)
        {
            return data;
        }

        data.Instance = (GameObject)Instantiate(prefab);
        data.Instance.name = assetName;
        data.ParticleSystemComponent = data.Instance.GetComponent<ParticleSystem>();
        foreach (ParticleSystem particles in data.Instance.GetComponentsInChildren<ParticleSystem>())
        {
            if (particles.enableEmission)
            {
                data.EnabledParticles.Add(particles);
            }
        }
        return data;
    }
}
