/*
 * Swaps the material's main texture between two textures every timeToSwitch seconds.
 */
using UnityEngine;

public class TextureSwapper : MonoBehaviour
{
    public Texture2D frame1;
    public Texture2D frame2;
    private float currentTimer = 0;
    public float timeToSwitch = 2;
    private bool firstFrame = true;
	// Use this for initialization
	void Start ()
    {
       
	}

    // Update is called once per frame
    void Update()
    {
        currentTimer += Time.deltaTime;
        if (currentTimer >= timeToSwitch)
        {
            // firstFrame starts true, so the first swap shows frame2. Until then, the material
            // keeps its own texture.
            firstFrame = !firstFrame;
            if (firstFrame)
            {
                // Reading material creates a per-renderer material instance.
                GetComponent<Renderer>().material.SetTexture("_MainTex", frame1);
            }
            else
            {
                GetComponent<Renderer>().material.SetTexture("_MainTex", frame2);
            }
            currentTimer = 0;
        }
    }
}
