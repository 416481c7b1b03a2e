using System;
using UnityEngine;
using Xunit;

namespace PlayTests
{
    /// <summary>A Spline rebuilt from its nodes: Bezier sections through the nodes, read by distance along them.</summary>
    [Collection("FrameLoop")]
    public class SplineTests : IDisposable
    {
        public SplineTests()
        {
            FrameLoop.Reset();
        }

        public void Dispose()
        {
            FrameLoop.Reset();
        }

        static SplineNode Node(Vector3 position, float yaw)
        {
            var node = new GameObject("Node").AddComponent<SplineNode>();
            node.transform.position = position;
            node.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            return node;
        }

        [Fact]
        public void RefreshedSplinePassesThroughItsNodesAtEvenSpacing()
        {
            var spline = new GameObject("JumpSpline").AddComponent<Spline>();
            spline._cubicBezSpline = new CBSpline();
            spline._nodes = new[] { Node(Vector3.zero, 0f), Node(new Vector3(0f, 0f, 20f), 0f), Node(new Vector3(10f, 0f, 30f), 90f) };

            spline.RefreshSpline();
            CBSpline curve = spline._cubicBezSpline;

            Assert.Equal(2, curve.sections.Count);
            Assert.True(Vector3.Distance(curve.Interp(0f), Vector3.zero) < 0.01f);
            Assert.True(Vector3.Distance(curve.Interp(1f), new Vector3(10f, 0f, 30f)) < 0.01f);
            // Longer than the chords, shorter than a quarter circle of the corner.
            Assert.InRange(curve.length, 20f + (float)Math.Sqrt(200.0), 20f + 10f * Mathf.PI / 2f);
            Assert.True(Vector3.Distance(curve.Forward(0f), Vector3.forward) < 0.01f);

            // Time is distance along the spline: ten equal steps of time are ten equal steps of road.
            float step = curve.length / 10f;
            for (int i = 0; i < 10; i++)
            {
                float walked = Vector3.Distance(curve.Interp(i / 10f), curve.Interp((i + 1) / 10f));
                Assert.InRange(walked, step * 0.97f, step * 1.001f);
            }
        }
    }
}
