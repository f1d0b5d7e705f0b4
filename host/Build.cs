using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// "Make a GameObject with a component under a parent": what a scene file holds, written in code.
// Roots stay inactive until Activate(), so every reference is set before Awake runs, as in a loaded scene.
public static class Build
{
    static readonly List<GameObject> roots = new List<GameObject>();

    public static GameObject Go(string name, Transform parent = null)
    {
        var g = new GameObject(name, typeof(RectTransform));
        if (parent == null) { g.SetActive(false); roots.Add(g); }
        else g.transform.SetParent(parent, false);
        return g;
    }
    public static GameObject Go(this Transform p, string name, bool active = true)
    {
        var g = Go(name, p);
        if (!active) g.SetActive(false);
        return g;
    }
    public static T Add<T>(this Transform p, string name) where T : Component { return Go(name, p).AddComponent<T>(); }
    // Templates (prefabs) sit active under an inactive holder: they never run, Instantiate copies them.
    public static Transform Holder(this Transform p) { return p.Go("Prefabs", false).transform; }
    public static Sprite Sp(string name) { return Resources.Load<Sprite>(name); }
    public static Text Txt(this Transform p, string name, string s = "")
    {
        var t = p.Add<Text>(name);
        t.text = s;
        return t;
    }
    public static Image Img(this Transform p, string name)
    {
        var i = p.Add<Image>(name);
        i.sprite = Sp(name);
        return i;
    }
    public static Button Btn(this Transform p, string name, UnityAction a = null)
    {
        var b = p.Add<Button>(name);
        b.gameObject.AddComponent<Image>();
        b.transform.Txt("Text", name);
        if (a != null) b.onClick.AddListener(a);
        return b;
    }
    public static InputField Input(this Transform p, string name, string s = "")
    {
        var f = p.Add<InputField>(name);
        f.text = s;
        return f;
    }
    public static void Activate()
    {
        foreach (var r in roots) r.SetActive(true);
        roots.Clear();
    }
}
