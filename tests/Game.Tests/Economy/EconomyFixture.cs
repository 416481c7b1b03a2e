using System;
using System.Diagnostics;
using System.Threading;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace EconomyTests
{
    /// <summary>The server stand-in on a free loopback port and a connected Hub, driven by the frame loop.</summary>
    public abstract class EconomyFixture : IDisposable
    {
        protected readonly SparxServer.Server Server = new SparxServer.Server(0);
        protected readonly Hub Hub;

        protected EconomyFixture() : this(0f)
        {
        }

        /// <summary>While idle the Hub asks for the server's pushes every pollSeconds.</summary>
        protected EconomyFixture(float pollSeconds)
        {
            FrameLoop.Reset();
            Hub = new GameObject("Setup").AddComponent<Hub>();
            Hub.Initialize(new Config { ApiUrl = Server.Url, AsyncPollSeconds = pollSeconds });
            Hub.Connect();
            RunUntil(() => Hub.State == HubState.Connected);
        }

        public void Dispose()
        {
            FrameLoop.Reset();
            Server.Dispose();
        }

        protected static void RunUntil(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                FrameLoop.Step(0.02f);
                Thread.Sleep(1);
            }
        }

        /// <summary>Runs a store call and waits for its (error, redeemers).</summary>
        protected static Tuple<string, System.Collections.Generic.List<RedeemerItem>> Wait(Action<EB.Action<string, System.Collections.Generic.List<RedeemerItem>>> call)
        {
            Tuple<string, System.Collections.Generic.List<RedeemerItem>> result = null;
            call((err, redeemers) => result = Tuple.Create(err, redeemers));
            RunUntil(() => result != null);
            return result;
        }
    }
}
