using UnityEngine;

/// <summary>
/// Layer helpers for physics queries.
/// </summary>
public static class UnityLayerHelper
{
    /// <summary>
    /// The mask of the named layers; names that are no layer are left out.
    /// </summary>
    public static int GetLayerMask(string[] layerNames)
    {
        int mask = 0;
        foreach (string layerName in layerNames)
        {
            int layer = LayerMask.NameToLayer(layerName);
            if (layer >= 0)
            {
                mask |= 1 << layer;
            }
        }
        return mask;
    }
}
