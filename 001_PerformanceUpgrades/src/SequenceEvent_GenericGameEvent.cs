/// <summary>
/// A scene event that carries one value besides its name, fired with
/// EB.Sequence.Runtime.Event.Activate(target, new GenericGameEventTarget(name, value), typeof(SequenceEvent_GenericGameEvent)).
/// </summary>
public class SequenceEvent_GenericGameEvent : EB.Sequence.Runtime.Event
{
    public class GenericGameEventTarget
    {
        public string _eventName;
        public object _eventObject;

        public GenericGameEventTarget(string eventName, object eventObject)
        {
            _eventName = eventName;
            _eventObject = eventObject;
        }
    }

    protected override string GetName(object data)
    {
        GenericGameEventTarget target = data as GenericGameEventTarget;
        return target != null ? target._eventName : null;
    }
}
