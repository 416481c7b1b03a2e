using SystemsTests;
using UnityEngine;

namespace FeatureTests
{
    /// <summary>The player's way to the top bar (main menu → garage) and taps on windows' parts.</summary>
    static class SocialTopBar
    {
        public static WindowManager.WindowInfo Window(WindowManager.WindowLayer layer, string name)
        {
            return WindowManager.Instance.GetWindow(layer, name);
        }

        /// <summary>Taps the named object below parent (its collider).</summary>
        public static void Click(GameObject parent, string name)
        {
            UICamera.Click(EB.Util.GetObjectExactMatch(parent, name).GetComponentInChildren<BoxCollider>().gameObject);
        }

        /// <summary>The top bar's profile button, to the player's profile.</summary>
        public static GameObject Profile()
        {
            Click(Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject, "ProfilePic");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "UserProfile_Popup")));
            return Window(FastWindowLayer.Popup, "UserProfile_Popup").screenObject;
        }

        /// <summary>The profile's options button, to the options.</summary>
        public static GameObject Options(GameObject profile)
        {
            Click(profile, "ButtonOptions");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Popup, "Options_Popup")));
            return Window(FastWindowLayer.Popup, "Options_Popup").screenObject;
        }

        /// <summary>The device's back button, once the screens let it through.</summary>
        public static void Back()
        {
            Session.RunUntil(() => WindowManager.Instance.CanPressBackButton());
            WindowManager.Instance.HandleBackButton();
        }

        /// <summary>Closes the popups before the game ends: an open profile leaves the settings' listeners (static, EB.Options) only as it closes.</summary>
        public static void ClosePopups()
        {
            WindowManager.Instance.CloseAll(FastWindowLayer.Popup);
            Session.RunUntil(() => WindowManager.Instance.GetStack(FastWindowLayer.Popup).Count == 0);
        }

        /// <summary>The player gets a name (the crew screen asks for one first).</summary>
        public static void Named(Session game, string name)
        {
            string named = null;
            game.Hub.LoginManager.SetName(name, false, err => named = err ?? string.Empty);
            Session.RunUntil(() => named != null);
        }

        /// <summary>From the main menu to the crew screen of the player, named Racer, without a crew: its non-member overlay.</summary>
        public static GameObject ToCrewScreen(Session game)
        {
            Named(game, "Racer");
            Tap("CrewButtonContainer");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay")));
            return Window(FastWindowLayer.Overlay, "Alliance_NonMember_Overlay").screenObject;
        }

        /// <summary>From the main menu to the garage, with its top bar.</summary>
        public static void ToGarage()
        {
            Click(Window(FastWindowLayer.Screen, "MainMenu_Screen").screenObject, "ButtonGarage");
            Session.RunUntil(() => Session.IsOpen(Window(FastWindowLayer.Overlay, "TopBar_Overlay")) && Window(WindowManager.LoadingScreenLayer, "Loading_Screen") == null);
        }

        /// <summary>From the main menu to the garage; then taps the top bar's button.</summary>
        public static void Tap(string button)
        {
            ToGarage();
            Click(Window(FastWindowLayer.Overlay, "TopBar_Overlay").screenObject, button);
        }
    }
}
