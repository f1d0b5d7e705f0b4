using UnityEngine;
using UnityEngine.UI;

public class AutoSizeContent : MonoBehaviour {

    float spacing, padding;
    RectTransform trans;
    VerticalLayoutGroup layout;

	// Use this for initialization
	void Start () {
        trans = GetComponent<RectTransform>();
        layout = GetComponent<VerticalLayoutGroup>();
        if(layout != null)
        {
            spacing += layout.spacing;
            padding += layout.padding.top + layout.padding.bottom;

        }
    }

    // Update is called once per frame
    void Update () {
        AutoSize();
    }

    /// <summary>
    /// Height is each child's height plus the spacing between children, plus padding. Example: two
    /// children of 50 with spacing 10 and padding 20 give 130.
    /// </summary>
    void AutoSize()
    {
        float _height = 0;
        foreach (RectTransform transform in trans)
        {
            _height += transform.rect.height + spacing;
        }
        if(trans.childCount > 0)
        {
            _height -= spacing;
        }
        _height += padding;
        trans.sizeDelta = new Vector2(trans.sizeDelta.x, _height);
    }
}
