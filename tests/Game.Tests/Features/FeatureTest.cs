using System;
using SystemsTests;
using UnityEngine;

namespace FeatureTests
{
    /// <summary>A feature test on the whole game, started as the player starts it, with the screen helpers its steps use.</summary>
    public abstract class FeatureTest : IDisposable
    {
        protected readonly Session _game = Session.StartGame();

        public void Dispose()
        {
            _game.Dispose();
        }

        protected static WindowManager.WindowInfo Window(WindowManager.WindowLayer layer, string name)
        {
            return WindowManager.Instance.GetWindow(layer, name);
        }

        protected static void Click(GameObject under, string name)
        {
            UICamera.Click(EB.Util.FindComponent<BoxCollider>(EB.Util.GetObjectExactMatch(under, name)).gameObject);
        }
    }
}
