/*
 * Exercises game widgets that rely on EB.Util's finders and EB.Sequence's listeners. A difficulty
 * gauge and a stat row must pick their parts by exact child name, passing over siblings whose
 * names only start with the wanted one. A shift button must message its controller target on each
 * shift, and raise a scene event to listeners only on a shift up. FrameLoop is reset before and
 * after each test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace EBTests
{
    /// <summary>EB.Util's finders and EB.Sequence's listeners, through the game's widgets.</summary>
    [Collection("FrameLoop")]
    public class UtilTests : IDisposable
    {
        /// <summary>
        /// Counts the shift messages the button sends to its controller target, with one counter
        /// for each direction.
        /// </summary>
        public class ShiftReceiver : MonoBehaviour
        {
            public int ups;
            public int downs;

            void OnShiftUpTouched() { ups++; }
            void OnShiftDownTouched() { downs++; }
        }

        public UtilTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        [Fact]
        public void DifficultyGaugeFindsItsPartsByExactNameBelowIt()
        {
            GameObject gauge = new GameObject("Gauge");
            // The gauge stays inactive until the component is added and HardColor is set, and only
            // then is it activated.
            gauge.SetActive(false);
            GameObject bar = Child(gauge, "DifficultyBar");
            UISprite colorBar = Child(bar, "DifficultyColor").AddComponent<UISprite>();
            // PointerShadow is added before Pointer and begins with its name, so a first-match or
            // prefix search would land on it; the last assert checks that it keeps its colour.
            UISprite decoy = Child(bar, "PointerShadow").AddComponent<UISprite>();
            UISprite pointer = Child(bar, "Pointer").AddComponent<UISprite>();
            GameObject labelObject = Child(gauge, "Label");
            UILabel label = Child(labelObject, "Text").AddComponent<UILabel>();

            DifficultyGauge difficulty = gauge.AddComponent<DifficultyGauge>();
            difficulty.HardColor = Color.red;
            gauge.SetActive(true);
            // 0.7 is in the hard band: the label gets the hard string key, and both the pointer
            // and the colour bar take HardColor.
            difficulty.Value = 0.7f;

            Assert.Equal("ID_UI_DIFFICULTY_HARD", label.text);
            Assert.Equal(Color.red, pointer.color);
            Assert.Equal(Color.red, colorBar.color);
            Assert.NotEqual(Color.red, decoy.color);
        }

        [Fact]
        public void UserStatItemFillsTheLabelsNamedExactly()
        {
            GameObject row = new GameObject("Stat");
            // StatTitleShadow comes before StatTitle for the same reason, while the value label
            // sits one level deeper, on a child named Text under StatValue.
            UILabel titleShadow = Child(row, "StatTitleShadow").AddComponent<UILabel>();
            UILabel title = Child(row, "StatTitle").AddComponent<UILabel>();
            UILabel value = Child(Child(row, "StatValue"), "Text").AddComponent<UILabel>();
            UserStatItem item = row.AddComponent<UserStatItem>();

            item.SetData(new UserStatItem.ItemData("Races won", "12"));

            Assert.Equal("Races won", title.text);
            Assert.Equal("12", value.text);
            Assert.NotEqual("Races won", titleShadow.text);
        }

        [Fact]
        public void ShiftButtonFiresItsSceneEventToListenersOnlyOnShiftUp()
        {
            List<string> heard = new List<string>();
            GameObject source = null;
            EB.Action<GameObject, object> handler = (target, data) => { source = target; heard.Add((string)data); };
            EB.Sequence.Component.AddListener("OnShiftUpTouched", handler);
            try
            {
                GameObject buttonObject = new GameObject("Shifter");
                ShiftButton button = buttonObject.AddComponent<ShiftButton>();
                ShiftReceiver receiver = new GameObject("Car").AddComponent<ShiftReceiver>();
                button.ControllerTarget = receiver.gameObject;
                button.ViewTarget = new GameObject("Knob");

                // Dragging down by 30 shifts down once; no listener hears anything, because the
                // scene event belongs to shift up only.
                buttonObject.SendMessage("OnDrag", new Vector2(0f, -30f));
                FrameLoop.Step(0.02f);
                Assert.Equal(1, receiver.downs);
                Assert.Empty(heard);

                buttonObject.SendMessage("OnPress", false);
                // Twenty frames of 0.02 s pass after the release, before the upward drag.
                FrameLoop.Run(20, 0.02f);
                buttonObject.SendMessage("OnDrag", new Vector2(0f, 30f));
                FrameLoop.Step(0.02f);

                Assert.Equal(1, receiver.ups);
                // The listener gets the event's name as its data and the button's own GameObject
                // as the source.
                Assert.Equal(new[] { "OnShiftUpTouched" }, heard);
                Assert.Same(buttonObject, source);
            }
            finally
            {
                // The listener was registered through a static call, so it is removed in finally
                // to keep it from outliving this test, even when an assert fails.
                EB.Sequence.Component.RemoveListener("OnShiftUpTouched", handler);
            }
        }
    }
}
