using System.Collections;
using UnityEngine;

namespace EB.Sparx
{
    /// <summary>
    /// A part of the client that the Hub creates and drives: Initialize once (Hub and its
    /// ApiEndPoint are set by then), Connect after each login (LoginManager.LoginData holds the
    /// login reply), Async for each server push addressed to it (by class name), Disconnect on
    /// logout or a fatal error.
    /// </summary>
    public abstract class SubSystem
    {
        public Hub Hub { get; internal set; }

        public SubSystemState State { get; protected set; }

        public virtual void Initialize(Config config)
        {
        }

        public abstract void Connect();

        public abstract void Disconnect(bool isLogout);

        public abstract void Async(string message, object payload);

        /// <summary>Runs the coroutine on the Hub's object.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Hub.StartCoroutine(routine);
        }
    }
}
