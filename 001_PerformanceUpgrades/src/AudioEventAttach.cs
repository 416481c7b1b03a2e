/*
 * Connects a sound to another component's delegate field by reflection, so that invoking that
 * delegate plays _toPlay on this object's AudioEmitter. The hookup happens once, in Start.
 */
using System.Reflection;

using UnityEngine;

public class AudioEventAttach : MonoBehaviour 
{
    public MonoBehaviour _sourceInstance;

    public string _delegateName;
    
    public AudioEvent _toPlay;

    AudioEmitter _audioEmitter;

    void Start() 
    {
        _audioEmitter = GetComponent<AudioEmitter>();

        if(_sourceInstance != null && !string.IsNullOrEmpty(_delegateName))
        {
            // GetField with no binding flags finds only public fields, so a private delegate field
            // logs the warning.
            FieldInfo info = _sourceInstance.GetType().GetField(_delegateName);

            if(info == null)
            {
                EB.Debug.LogWarning("COULD NOT FIND THE SPECIFIED DELEGATE " + _delegateName);
            }
            else
            {
                MethodInfo method = GetType().GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);

                // CreateDelegate throws unless the field's delegate type matches OnEvent's shape:
                // no parameters and a void return.
                System.Delegate soundFunction = System.Delegate.CreateDelegate(info.FieldType, this, method);

                // This replaces whatever delegate the field held before.
                info.SetValue(_sourceInstance, soundFunction);
            }
        }
        else
        {
            EB.Debug.LogWarning("The source instance or delegate name could not be used to attach an AudioEvent : " + _sourceInstance + ", " + _delegateName);
        }
    }

    void OnEvent()
    {
        _audioEmitter.Play(_toPlay);
    }
}
