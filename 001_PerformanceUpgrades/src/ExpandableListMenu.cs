/*
 * Builds the menu's entries from the given labels each time Init runs, finding the list and the
 * entry template among the children and wiring the header toggle only once. Init must run before
 * any tap can reach Select, and it leaves the list collapsed with the header showing the label at
 * selectedIndex.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-down list: the child "Header" shows the chosen entry and opens or closes the list when
/// tapped; the list ("List") holds one copy of its child "Option" per entry. Tapping an entry
/// chooses it, closes the list and reports its index.
/// </summary>
public class ExpandableListMenu : MonoBehaviour
{
    GameObject _list;
    GameObject _optionTemplate;
    UILabel _headerLabel;
    List<string> _labels;
    readonly List<GameObject> _options = new List<GameObject>();
    EB.Action<int> _onSelected;
    bool _wired;

    public void Init(List<string> labels, int selectedIndex, EB.Action<int> onSelected)
    {
        _labels = labels;
        _onSelected = onSelected;
        Transform header = transform.Find("Header");
        Transform list = transform.Find("List");
        _list = list != null ? list.gameObject : null;
        if (header != null)
        {
            _headerLabel = header.GetComponentInChildren<UILabel>();
            BoxCollider headerBox = header.GetComponentInChildren<BoxCollider>();
            // _wired stops repeated Init calls from adding a second toggle handler, which would
            // open and then close the list on a single tap.
            if (headerBox != null && !_wired)
            {
                _wired = true;
                UIEventListener.Get(headerBox.gameObject).onClick += delegate(GameObject go) { SetExpanded(!_list.activeSelf); };
            }
        }
        if (_list == null)
        {
            return;
        }
        // The template is found once and hidden, so it never shows as an entry itself.
        if (_optionTemplate == null)
        {
            Transform option = _list.transform.Find("Option");
            _optionTemplate = option != null ? option.gameObject : null;
            if (_optionTemplate != null)
            {
                _optionTemplate.SetActive(false);
            }
        }
        // Copies made by an earlier Init are destroyed before new ones are built; the template is
        // never in _options.
        foreach (GameObject old in _options)
        {
            Destroy(old);
        }
        _options.Clear();
        if (_optionTemplate != null)
        {
            for (int i = 0; i < labels.Count; i++)
            {
                GameObject option = NGUITools.AddChild(_list, _optionTemplate);
                option.SetActive(true);
                // Entries stack downward by the template's height: with a template 40 high, entry
                // 2 sits at y = -80.
                option.transform.localPosition = new Vector3(0f, -i * OptionHeight(), 0f);
                UILabel label = option.GetComponentInChildren<UILabel>();
                if (label != null)
                {
                    label.text = labels[i];
                }
                // index copies i so each click handler keeps its own entry number instead of
                // sharing the loop variable.
                int index = i;
                BoxCollider box = option.GetComponentInChildren<BoxCollider>();
                if (box != null)
                {
                    UIEventListener.Get(box.gameObject).onClick += delegate(GameObject go) { Select(index); };
                }
                _options.Add(option);
            }
        }
        ShowChosen(selectedIndex);
        SetExpanded(false);
    }

    void Select(int index)
    {
        ShowChosen(index);
        SetExpanded(false);
        if (_onSelected != null)
        {
            _onSelected(index);
        }
    }

    void ShowChosen(int index)
    {
        // An out-of-range index such as -1 leaves the header text unchanged.
        if (_headerLabel != null && index >= 0 && index < _labels.Count)
        {
            _headerLabel.text = _labels[index];
        }
    }

    void SetExpanded(bool expanded)
    {
        if (_list != null)
        {
            _list.SetActive(expanded);
        }
    }

    float OptionHeight()
    {
        UIWidget widget = _optionTemplate.GetComponent<UIWidget>();
        return widget != null ? widget.height : 0f;
    }
}
