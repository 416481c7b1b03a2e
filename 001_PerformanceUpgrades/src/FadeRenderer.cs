/*
 * Fades the colour of a GameObject's renderer material from a start colour to an end colour over a
 * set time, after an optional delay. Do records a FadeRendererColor in the static animationList
 * and, on first use, creates a hidden host carrying this component. The host's Update steps each
 * entry on game time, or on Time.realtimeSinceStartup when useRealTime is set. UpdateRenderer
 * writes the colour into the first shader colour property it finds. An entry leaves the list when
 * it completes, when End is called, or when its object, renderer or material is gone.
 */
using System.Collections;
using UnityEngine;

public class FadeRenderer : MonoBehaviour
{
    public static ArrayList animationList = new ArrayList();
    
    /// <summary>
    /// Unity's null check also reports a destroyed host as null, so the next Do recreates it.
    /// </summary>
    private static GameObject _fadeRendererGameObject = null;

    /// <summary>
    /// Holds the state of one fade. All times are absolute values fixed in Do, and the real* pair
    /// is read only when useRealTime is true.
    /// </summary>
    public class FadeRendererColor
    {
        public GameObject go;
        public Color startValue;
        public Color currentValue;
        public Color endValue;
        public float startTime;
        public float realStartTime;
        public float currentTime;
        public float endTime;
        public float realEndTime;
        public EZAnimation.EASING_TYPE easing;
        public bool useRealTime;
        
        /// <summary>
        /// Applies endValue immediately and drops the fade, without checking that the object or
        /// renderer still exists.
        /// </summary>
        public void End()
        {
            currentValue = endValue;
            UpdateRenderer(this);
            animationList.Remove(this);
        }
    }

    /// <summary>
    /// This overload leaves useRealTime false, so the fade follows Time.time and halts while
    /// Time.timeScale is zero.
    /// </summary>
    public static FadeRendererColor Do(GameObject go, Color startValue, Color endValue, float duration, float delay)
    {
        // create the _fadeRendererGameObject and attach our script
        if (FadeRenderer._fadeRendererGameObject == null)
        {
            FadeRenderer._fadeRendererGameObject = new GameObject("FadeRenderer");
            _fadeRendererGameObject.AddComponent<FadeRenderer>();
        }
        
        // create a new FadeRendererColor to hold all of our params
        FadeRendererColor newAnim = new FadeRendererColor();
        
        // load new animation class with passed in params
        newAnim.go = go;
        newAnim.startValue = startValue;
        newAnim.currentValue = startValue;
        newAnim.endValue = endValue;
        newAnim.startTime = Time.time + delay;
        newAnim.endTime = newAnim.startTime + duration;
         
        // add the anim to the list
        animationList.Add(newAnim);
        
        // return the anim to the caller   
        return newAnim;
    }

    /// <summary>
    /// Both clocks are recorded, but Update reads only the one chosen by useRealTime.
    /// realtimeSinceStartup ignores Time.timeScale, so a real-time fade keeps running while the
    /// game is paused.
    /// </summary>
    public static FadeRendererColor Do(GameObject go, Color startValue, Color endValue, float duration, float delay, bool useRealTime)
    {
        // create the _fadeRendererGameObject and attach our script
        if (FadeRenderer._fadeRendererGameObject == null)
        {
            FadeRenderer._fadeRendererGameObject = new GameObject("FadeRenderer");
            _fadeRendererGameObject.AddComponent<FadeRenderer>();
        }
        
        // create a new FadeRendererColor to hold all of our params
        FadeRendererColor newAnim = new FadeRendererColor();
        
        // load new animation class with passed in params
        newAnim.go = go;
        newAnim.startValue = startValue;
        newAnim.currentValue = startValue;
        newAnim.endValue = endValue;
        newAnim.startTime = Time.time + delay;
        newAnim.realStartTime = Time.realtimeSinceStartup + delay;
        newAnim.endTime = newAnim.startTime + duration;
        newAnim.realEndTime = newAnim.realStartTime + duration;
        newAnim.useRealTime = useRealTime;
         
        // add the anim to the list
        animationList.Add(newAnim);
        
        // return the anim to the caller   
        return newAnim;
    }


    private void Update()
    {
        foreach (FadeRendererColor theAnim in animationList)
        {
            if (theAnim != null)
            {
                if (theAnim.go == null)
                {
                    // something destroyed the object, so stop this animation
                    animationList.Remove(theAnim);
                    // Any removal ends this frame's pass, because continuing a foreach over the
                    // modified ArrayList would throw. The remaining entries are handled on later
                    // frames.
                    break;
                }
                if (theAnim.go.GetComponent<Renderer>() == null)
                {
                    // something destroyed the renderer, so stop this animation
                    animationList.Remove(theAnim);
                    break;
                }
                // Reading Renderer.material gives the renderer its own material instance, so a
                // fade does not change other renderers that share the material asset.
                if (theAnim.go.GetComponent<Renderer>().material == null)
                {
                    // something destroyed the material, so stop this animation
                    animationList.Remove(theAnim);
                    break;
                }

                if (theAnim.useRealTime)
                {
                    // Example: with realStartTime 5, realEndTime 7 and a current real time of 6, t
                    // is 0.5 and Color.Lerp returns the midpoint. A zero duration skips straight
                    // to this finish branch.
                    if (Time.realtimeSinceStartup > theAnim.realEndTime)
                    {
                        // animation is over
                        theAnim.currentValue = theAnim.endValue;
                        UpdateRenderer(theAnim);
                        animationList.Remove(theAnim);
                        break;
                    }
                    else if (Time.realtimeSinceStartup > theAnim.realStartTime)
                    {
                        // still animating
                        float t = (Time.realtimeSinceStartup - theAnim.realStartTime) / (theAnim.realEndTime - theAnim.realStartTime);
                    
                        theAnim.currentValue = Color.Lerp(theAnim.startValue, theAnim.endValue, t);
                        UpdateRenderer(theAnim);
                    }
                }
                else
                {
                    if (Time.time > theAnim.endTime)
                    {
                        // animation is over
                        theAnim.currentValue = theAnim.endValue;
                        UpdateRenderer(theAnim);
                        animationList.Remove(theAnim);
                        break;
                    }
                    else if (Time.time > theAnim.startTime)
                    {
                        // still animating
                        float t = (Time.time - theAnim.startTime) / (theAnim.endTime - theAnim.startTime);
                    
                        theAnim.currentValue = Color.Lerp(theAnim.startValue, theAnim.endValue, t);
                        UpdateRenderer(theAnim);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries _Color, then _TintColor, then _MainColor, and sets only the first one the shader has.
    /// If none exists, the colour is silently not applied.
    /// </summary>
    static void UpdateRenderer(FadeRendererColor theAnim)
    {
        if (theAnim.go.GetComponent<Renderer>().material.HasProperty("_Color"))
        {
            theAnim.go.GetComponent<Renderer>().material.SetColor("_Color", theAnim.currentValue);
        }
        else if (theAnim.go.GetComponent<Renderer>().material.HasProperty("_TintColor"))
        {
            theAnim.go.GetComponent<Renderer>().material.SetColor("_TintColor", theAnim.currentValue);
        }
        else if (theAnim.go.GetComponent<Renderer>().material.HasProperty("_MainColor"))
        {
            theAnim.go.GetComponent<Renderer>().material.SetColor("_MainColor", theAnim.currentValue);
        }
    }
}
