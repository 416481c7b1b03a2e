/*
 * Calls ShadowManager.Init twice, first for low quality and one shadow, then for high quality and
 * two, runs one frame, and expects the first call's texture released and a created texture for
 * each of the two shadows.
 */
using System;
using SOLTALIX.Rendering;
using UnityEngine;
using Xunit;

namespace PerformanceTests
{
    /// <summary>The shadow textures ShadowManager.Init makes for a quality and shadow count.</summary>
    [Collection("FrameLoop")]
    public class ShadowManagerTests : IDisposable
    {
        public ShadowManagerTests()
        {
            // The loop is reset here and again in Dispose, so each test in the shared "FrameLoop"
            // collection starts from a reset loop.
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        [Fact]
        public void ChangingTheQualityReleasesTheOldTexturesAndKeepsTheNewOnes()
        {
            ShadowManager shadows = ShadowManager.Instance;
            shadows.Init(new ShadowManager.Config { Quality = ShadowManager.eSHADOW_QUALITY.Low, NumShadows = 1 });
            RenderTexture old = shadows._ShadowTextures[0];

            shadows.Init(new ShadowManager.Config { Quality = ShadowManager.eSHADOW_QUALITY.High, NumShadows = 2 });
            FrameLoop.Step(0.02f);

            Assert.False(old.IsCreated());
            Assert.Equal(2, shadows._ShadowTextures.Length);
            Assert.All(shadows._ShadowTextures, texture => Assert.True(texture.IsCreated()));
        }
    }
}
