/*
 * Tests that a contextual tutorial group merged into the game's TutorialManager can be run.
 * Completing its one tutorial must then mark the group completed both locally and in the Sparx
 * TutorialManager's user data.
 */
using System.Collections;
using EB.Sparx;
using UnityEngine;
using Xunit;

namespace ProgressionTests
{
    [Collection("FrameLoop")]
    public class TutorialTests
    {
        [Fact]
        public void AFinishedContextualTutorialCompletesItsGroupOnTheServer()
        {
            using (SystemsTests.Session session = new SystemsTests.Session())
            {
                global::TutorialManager tutorials = new GameObject("TutorialManager").AddComponent<global::TutorialManager>();
                // Merges a contextual DB holding one group with one tutorial, then looks the group
                // up by id 1.
                tutorials.MergeTutorialDB(EB.JSON.Parse("{\"data\": {\"CONTEXTUAL\": [{\"gn\": \"Garage\", \"gi\": 1, \"t\": [{\"tn\": \"Intro\", \"ti\": 1, \"tgi\": 1}]}]}}"));
                global::TutorialManager.TutorialGroup group = tutorials.FindTutorialGroup(1);

                bool? started = null;
                tutorials.RunContextualTutorial(1, ok => started = ok);
                SystemsTests.Session.RunUntil(() => started != null);
                Assert.Equal(global::TutorialManager.TUTORIAL_STATUS.RUNNING, group.Status);
                // Running the group sets its local status but not yet the server-side state, which
                // is keyed "G1" for group 1.
                Assert.NotEqual(TutorialState.Completed, EB.Sparx.TutorialManager.Instance.UserData["G1"].State);

                bool? completed = null;
                tutorials.CompleteTutorial(group.Tutorials[0], ok => completed = ok);
                SystemsTests.Session.RunUntil(() => completed != null);

                // The completion callback reports success, and only then are both states checked.
                Assert.True(completed);
                Assert.Equal(global::TutorialManager.TUTORIAL_STATUS.COMPLETED, group.Status);
                Assert.Equal(TutorialState.Completed, EB.Sparx.TutorialManager.Instance.UserData["G1"].State);
            }
        }
    }
}
