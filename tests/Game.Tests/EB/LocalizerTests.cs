/*
 * Builds the LocTest_Screen tree by hand: three parameter inputs, a font-size input and a
 * container of three labels. It then submits the first parameter and checks each label's English
 * text. FrameLoop is reset in the constructor and in Dispose so no frame state carries between
 * tests, and the "FrameLoop" collection keeps these from running in parallel with the other tests
 * in that collection.
 */
using System;
using UnityEngine;
using Xunit;

namespace EBTests
{
    /// <summary>Screen labels filled through EB.Localizer.Format from the shipped English string table.</summary>
    [Collection("FrameLoop")]
    public class LocalizerTests : IDisposable
    {
        public LocalizerTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        [Fact]
        public void LocTestScreenPutsItsParametersIntoTheCanaryStrings()
        {
            GameObject root = new GameObject("LocTest_Screen");
            UIInput[] inputs = new UIInput[3];
            for (int i = 0; i < 3; ++i)
            {
                inputs[i] = Child(root, "Parameter" + i).AddComponent<UIInput>();
            }
            // FontSize gets an input but no value; none of the asserts read it.
            Child(root, "FontSize").AddComponent<UIInput>();
            GameObject strings = Child(root, "StringContainer");
            strings.AddComponent<AlignUIElements>();
            UILabel[] labels = new UILabel[3];
            for (int i = 0; i < 3; ++i)
            {
                labels[i] = Child(strings, "Parameters" + (i + 1)).AddComponent<UILabel>();
            }
            LocTest_Screen screen = root.AddComponent<LocTest_Screen>();
            inputs[0].value = "7";
            inputs[1].value = "km";
            inputs[2].value = "x";

            // Only the first parameter's submit is called, yet all three labels are expected to
            // change, each holding as many input values as the number in its name (Parameters1 →
            // "7", Parameters3 → "7, km, x").
            screen.OnParam0Submit();

            Assert.Equal("Parameter: 7", labels[0].text);
            Assert.Equal("Parameters: 7, km", labels[1].text);
            Assert.Equal("Parameters: 7, km, x", labels[2].text);
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }
    }
}
