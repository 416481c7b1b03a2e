using System.Collections;
using UnityEngine;

/// <summary>
/// Composites a car's body texture from its visual upgrades: the vinyl, then the body and hood
/// decals over it, each blended by its alpha.
/// </summary>
public class TextureCompositeManager : MonoBehaviour
{
    private const int COMPOSITE_SIZE = 512;

    public static TextureCompositeManager Instance { get; private set; }

    /// <summary>
    /// Makes the manager where no scene provides it (outside play mode).
    /// </summary>
    public static void Create()
    {
        new GameObject("TextureCompositeManager").AddComponent<TextureCompositeManager>();
    }

    private void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
    }

    public Coroutine CompositeTextures(GameObject carObj, bool isAI, CarDB.ENVIRONMENT_TYPE envType, EB.Action<Texture> callback)
    {
        return StartCoroutine(Composite(carObj.GetComponent<CarCreator>(), callback));
    }

    private IEnumerator Composite(CarCreator carCreator, EB.Action<Texture> callback)
    {
        Texture2D composite = new Texture2D(COMPOSITE_SIZE, COMPOSITE_SIZE, TextureFormat.ARGB32, false);
        Color[] pixels = new Color[COMPOSITE_SIZE * COMPOSITE_SIZE];
        Layer(pixels, carCreator.VinylTex);
        Layer(pixels, carCreator.DecalBodyTex);
        Layer(pixels, carCreator.DecalHoodTex);
        composite.SetPixels(pixels);
        composite.Apply();
        yield return null;
        callback(composite);
    }

    private static void Layer(Color[] pixels, Texture2D layer)
    {
        if (layer == null)
        {
            return;
        }
        for (int y = 0; y < COMPOSITE_SIZE; y++)
        {
            for (int x = 0; x < COMPOSITE_SIZE; x++)
            {
                Color over = layer.GetPixelBilinear((x + 0.5f) / COMPOSITE_SIZE, (y + 0.5f) / COMPOSITE_SIZE);
                int i = y * COMPOSITE_SIZE + x;
                pixels[i] = Color.Lerp(pixels[i], over, over.a);
            }
        }
    }
}
