/*
 * Checks the camera speed that PerformanceManager works out from the camera's movement between
 * frames. The frame loop is stepped by hand in 0.1 s frames. The test also checks that
 * PauseManager holds the speed at 0 and that resuming brings back the same value.
 */
using System;
using UnityEngine;
using Xunit;

namespace PerformanceTests
{
    /// <summary>The camera speed the environment blur reads, measured in a running level and held at 0 while PauseManager pauses it.</summary>
    [Collection("FrameLoop")]
    public class PerformanceManagerTests : IDisposable
    {
        public PerformanceManagerTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        [Fact]
        public void PausingTheLevelStopsTheCameraSpeed()
        {
            PerformanceManager manager = new GameObject("PerformanceManager").AddComponent<PerformanceManager>();
            Camera camera = new GameObject("Camera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 2f, 0f);
            manager.NotifyCameraDidCut(camera);
            manager.LevelStarted();
            FrameLoop.Step(0.1f);

            camera.transform.position = new Vector3(0f, 2f, 5f);
            FrameLoop.Step(0.1f);
            // The camera moved 5 units in a 0.1 s frame, so 5 / 0.1 = 50, compared to three
            // decimal places.
            Assert.Equal(50f, PerformanceManager.CameraSpeed, 3);

            PauseManager.PauseAll();
            camera.transform.position = new Vector3(0f, 2f, 10f);
            FrameLoop.Step(0.1f);
            Assert.Equal(0f, PerformanceManager.CameraSpeed);

            PauseManager.ResumeAll();
            camera.transform.position = new Vector3(0f, 2f, 15f);
            FrameLoop.Step(0.1f);
            // The camera again moved 5 units (from 10 to 15) in 0.1 s. Getting 50 rather than 100
            // means the move to 10 made while paused is not counted once the game resumes.
            Assert.Equal(50f, PerformanceManager.CameraSpeed, 3);
        }
    }
}
