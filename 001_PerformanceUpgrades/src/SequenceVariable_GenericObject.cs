/// <summary>
/// A sequence variable holding any object, e.g. the GenericGameEventTarget of the event that
/// started the sequence.
/// </summary>
public class SequenceVariable_GenericObject : EB.Sequence.Runtime.Variable
{
    private object _value;

    public override object Value
    {
        get { return _value; }
        set { _value = value; }
    }
}
