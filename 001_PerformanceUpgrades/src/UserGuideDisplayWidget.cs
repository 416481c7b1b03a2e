using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The title, description and badge of a guide toast. It holds the user guide's recommendations of
/// its toast's RecommendationType, asked for again each time its toast reads them; while Cycling it
/// steps through them every CycleSeconds and tells OnCycle which one is current.
/// </summary>
public class UserGuideDisplayWidget : MonoBehaviour
{
    public UILabel TitleLabel;
    public UILabel DescriptionLabel;
    public GameObject Badge;
    public float CycleSeconds = 5f;
    public UserGuide.RecommendationType RecommendationType;

    public EB.Action<UserGuide.Recommendation> OnCycle = null;
    public bool Cycling = false;
    public int BadgeCount = 0;

    private readonly List<UserGuide.Recommendation> _recommendations = new List<UserGuide.Recommendation>();
    private int _cycleIndex = 0;
    private float _cycleTimer = 0f;

    public UserGuide.Recommendation GetTopRecommendation(bool canSkip)
    {
        List<UserGuide.Recommendation> all = GetAllRecommendations(canSkip);
        return all.Count > 0 ? all[0] : null;
    }

    public List<UserGuide.Recommendation> GetAllRecommendations(bool canSkip)
    {
        _recommendations.Clear();
        _recommendations.AddRange(UserGuide.UserGuideManager.GetRecommendations(RecommendationType));
        return new List<UserGuide.Recommendation>(_recommendations);
    }

    public void UpdateBadgeCount()
    {
        BadgeCount = _recommendations.Count;
        if (Badge != null)
        {
            UILabel label = EB.Util.FindComponent<UILabel>(Badge);
            if (label != null)
            {
                label.text = BadgeCount.ToString();
            }
        }
    }

    public void ShowBadge(bool show)
    {
        if (Badge != null)
        {
            NGUITools.SetActive(Badge, show && BadgeCount > 0);
        }
    }

    private void Update()
    {
        if (!Cycling)
        {
            _cycleTimer = 0f;
            return;
        }
        _cycleTimer += Time.deltaTime;
        if (_cycleTimer < CycleSeconds)
        {
            return;
        }
        _cycleTimer = 0f;
        UserGuide.Recommendation current = null;
        if (_recommendations.Count > 0)
        {
            _cycleIndex = (_cycleIndex + 1) % _recommendations.Count;
            current = _recommendations[_cycleIndex];
        }
        if (OnCycle != null)
        {
            OnCycle(current);
        }
    }
}
