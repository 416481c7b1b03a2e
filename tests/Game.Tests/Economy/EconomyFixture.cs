using System;
using System.Collections.Generic;
using EB.Sparx;
using SystemsTests;

namespace EconomyTests
{
    /// <summary>A connected Hub against the server stand-in (a Session), and a wait for store calls.</summary>
    public abstract class EconomyFixture : IDisposable
    {
        readonly Session _session;

        protected SparxServer.Server Server { get { return _session.Server; } }
        protected Hub Hub { get { return _session.Hub; } }

        protected EconomyFixture() : this(0f)
        {
        }

        protected EconomyFixture(float pollSeconds)
        {
            _session = new Session(pollSeconds);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        protected static void RunUntil(Func<bool> done)
        {
            Session.RunUntil(done);
        }

        /// <summary>Runs a store call and waits for its (error, redeemers).</summary>
        protected static Tuple<string, List<RedeemerItem>> Wait(Action<EB.Action<string, List<RedeemerItem>>> call)
        {
            Tuple<string, List<RedeemerItem>> result = null;
            call((err, redeemers) => result = Tuple.Create(err, redeemers));
            RunUntil(() => result != null);
            return result;
        }
    }
}
