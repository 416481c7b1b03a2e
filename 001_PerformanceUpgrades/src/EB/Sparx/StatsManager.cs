using System.Collections;

namespace EB.Sparx
{
    /// <summary>The player's counters kept by the server (e.g. "alj", crews joined), from the login data ("stats").</summary>
    public class StatsManager : SubSystem
    {
        Hashtable _stats = new Hashtable();

        public override void Connect()
        {
            _stats = Dot.Object("stats", Hub.LoginManager.LoginData, new Hashtable());
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>0 for a counter the server has not kept.</summary>
        public int GetIntValue(string name)
        {
            return Dot.Integer(name, _stats, 0);
        }
    }
}
