/// <summary>
/// A scene event known by its name:
/// EB.Sequence.Component.Activate(target, "OnFeGarageStart", typeof(SequenceEvent_GameEvent)).
/// </summary>
public class SequenceEvent_GameEvent : EB.Sequence.Runtime.Event
{
    protected override string GetName(object data)
    {
        return data as string;
    }
}
