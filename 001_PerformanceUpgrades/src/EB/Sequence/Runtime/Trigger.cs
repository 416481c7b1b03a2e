using System.Collections.Generic;

namespace EB.Sequence.Runtime
{
    /// <summary>
    /// An outlet of an action: invoking it calls whatever has been connected to it, in order.
    /// </summary>
    public class Trigger
    {
        private readonly List<EB.Action> _targets = new List<EB.Action>();

        public void Connect(EB.Action target)
        {
            _targets.Add(target);
        }

        public void Invoke()
        {
            foreach (EB.Action target in _targets.ToArray())
            {
                target();
            }
        }
    }
}
