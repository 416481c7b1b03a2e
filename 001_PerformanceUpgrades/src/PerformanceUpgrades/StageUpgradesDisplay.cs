/*
 * Lays out a horizontal stage progress bar. Initialize sizes the background to availableWidth and
 * spawns one pip per maxProgress step under the alignment object. One frame later,
 * ContinueInitialization spaces the pips, centres the row, turns reached pips on, highlights the
 * current one and stretches the progress bar to it. The caller sets the public fields before
 * Initialize; references are cached on the first Initialize, and the panel in Awake.
 * DestroyInstances destroys the pips still listed in upgradePoints, so it belongs before a repeat
 * Initialize, which clears that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EB;

namespace PerformanceUpgrades
{
    public class StageUpgradesDisplay : MonoBehaviour
    {
        public GameObject upgradePipPrefab;
        public int currentProgress;
        public int maxProgress;
        public int availableWidth;
        bool referencesCached = false;

        AlignUIElements alignment;
        UISprite barBackground;
        UISprite barProgress;

        List<GameObject> upgradePoints = new List<GameObject>();
        List<EBGWidgetContainer> upgradePointContainers;

        UIPanel mainPanel;

        public void DestroyInstances()
        {
            foreach (var pip in upgradePoints)
            {
                NGUITools.Destroy(pip);
            }
        }

        /// <summary>
        /// When maxProgress is below 1, this returns without building anything, and any earlier
        /// pips and layout stay as they were.
        /// </summary>
        public void Initialize()
        {
            if (maxProgress < 1)
            {
                return;
            }

            if (!referencesCached)
            {
                CacheReferences();
            }

            barBackground.width = availableWidth;

            upgradePoints.Clear();
            alignment.alignedObjects.Clear();
            upgradePointContainers = new List<EBGWidgetContainer>();

            // Spawns one pip per progress step; for example, maxProgress 4 gives 4 pips and 4
            // aligned entries.
            for (int index = 0; index < maxProgress; ++index)
            {
                GameObject curPoint = NGUITools.AddChild(alignment.gameObject, upgradePipPrefab);
                EBGWidgetContainer curContainer = curPoint.FindComponent<EBGWidgetContainer>();
                upgradePoints.Add(curPoint);
                upgradePointContainers.Add(curContainer);
                AlignUIElements.AlignedObject alignedObject = new AlignUIElements.AlignedObject();
                alignedObject.widgetHolder = curContainer;
                // Each pip is added to the alignment's list here; the list is cleared above, so
                // calling Initialize again starts it afresh.
                alignment.alignedObjects.Add(alignedObject);
            }

            // Layout is deferred to the next frame through Coroutines.NextFrame, wrapped with
            // SafeAction and this component as owner.
            Coroutines.NextFrame(SafeAction.Wrap(this,
                () =>
                {
                    ContinueInitialization();
                }));
        }

        void ContinueInitialization()
        {
            int largestContainerWidth = 1;
            for (int index = 0; index < upgradePoints.Count; ++index)
            {
                EBGWidgetContainer curContainer = upgradePointContainers[index];
                curContainer.CalculateSize();
                largestContainerWidth = curContainer.width;
            }

            // maxProgress + 1 gaps share the width. For example, availableWidth 500 with 4 pips
            // that are 30 wide gives offsetGoal 100 and defaultOffset 70 between pips.
            int spots = maxProgress + 1;
            float offsetGoal = availableWidth / (float)spots;
            float defaultOffset = offsetGoal - largestContainerWidth;
            alignment.defaultOffset = defaultOffset;
            alignment.Reposition();
            EBGWidgetContainer alignmentContainer = alignment.gameObject.FindComponent<EBGWidgetContainer>();
            alignmentContainer.RebuildWidgetCache();
            alignmentContainer.ForceFullUpdate();
            alignmentContainer.CalculateSize();
            Vector3 newLocalPos = alignmentContainer.gameObject.transform.localPosition;
            int containerWidth = alignmentContainer.width;
            // Integer division centres the row: 500 - 450 gives x = 25, and an odd difference of
            // 51 also gives 25.
            newLocalPos.x = (availableWidth - containerWidth) / 2;
            alignmentContainer.gameObject.transform.localPosition = newLocalPos;

            UpdateIconStates();

            SetBarToProgressIndex(currentProgress);
            // Flags the panel for a single-frame update once layout and states have changed.
            mainPanel.singleFrameUpdate = true;
        }

        /// <summary>
        /// With currentProgress 3, curIndex is 2, so pips 0 to 2 use the on sprite and only pip 2
        /// is highlighted; with 0, every pip is off and none is highlighted.
        /// </summary>
        void UpdateIconStates()
        {
            const string onSpriteName = "StageUpgrade_progress_peep_on";
            const string offSpriteName = "StageUpgrade_progress_peep_off";
            int curIndex = currentProgress - 1;

            for (int i = 0; i < upgradePoints.Count; ++i)
            {
                GameObject parentContainer = upgradePoints[i];

                GameObject highlighter = parentContainer.GetObjectExactMatch("Highlight");
                highlighter.SetActive(i == curIndex);

                GameObject progressIcon = parentContainer.GetObjectExactMatch("ProgressIcon");
                UISprite iconSprite = progressIcon.FindComponent<UISprite>();
                iconSprite.spriteName = (i <= curIndex) ? onSpriteName : offSpriteName;
            }
        }

        /// <summary>
        /// Accepts 0 to the pip count inclusive: 0 gives an empty bar, the count gives the full
        /// availableWidth, and any other value ends at pip index-1. For example, with origin 25 and
        /// pip 1 at x 130, index 2 gives width 155. Out-of-range values are logged, and the bar is
        /// left unchanged.
        /// </summary>
        void SetBarToProgressIndex(int index)
        {
            if (index < 0 || index > upgradePoints.Count)
            {
                EB.Debug.Log("PerformanceUpgradesDisplay.SetBarToProgressIndex() - rejecting index: " + index);
                return;
            }

            float origin = alignment.transform.localPosition.x;
            float sizeX = 0;

            if (index > 0)
            {
                if (index == upgradePoints.Count)
                {
                    sizeX = availableWidth;
                }
                else
                {
                    sizeX = origin + upgradePoints[index - 1].transform.localPosition.x;
                }
            }

            barProgress.width = Mathf.RoundToInt(sizeX);
        }

        void CacheReferences()
        {
            referencesCached = true;
            GameObject curObject = gameObject.GetObjectExactMatch("Alignment");
            alignment = curObject.FindComponent<AlignUIElements>();

            curObject = gameObject.GetObjectExactMatch("BarBackground");
            barBackground = curObject.FindComponent<UISprite>();

            curObject = gameObject.GetObjectExactMatch("BarProgress");
            barProgress = curObject.FindComponent<UISprite>();
        }

        void Awake()
        {
            mainPanel = gameObject.FindComponentUpwards<UIPanel>();
        }
    }
}
