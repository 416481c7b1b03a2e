using UnityEngine;

/// <summary>
/// Points a car's renderers at the light probe anchor they sample lighting from: in the garage the
/// scene's anchor (this object), in the city the car's own "LightProbeAnchor" (else the car).
/// </summary>
public class LightProbeAnchor : MonoBehaviour
{
    private static LightProbeAnchor _instance;

    public static LightProbeAnchor Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("LightProbeAnchor").AddComponent<LightProbeAnchor>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        _instance = this;
    }

    public void AssignLightProbes(GameObject carObj, CarDB.ENVIRONMENT_TYPE envType)
    {
        Transform anchor = transform;
        if (envType != CarDB.ENVIRONMENT_TYPE.GARAGE)
        {
            GameObject carAnchor = EB.Util.GetObjectExactMatch(carObj, "LightProbeAnchor");
            anchor = carAnchor != null ? carAnchor.transform : carObj.transform;
        }
        foreach (Renderer carRenderer in carObj.GetComponentsInChildren<Renderer>())
        {
            carRenderer.useLightProbes = true;
            carRenderer.lightProbeAnchor = anchor;
        }
    }
}
