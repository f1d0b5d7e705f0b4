using UnityEngine.UI;

// The in-game power bar: its fill shows the strength of the shot being aimed (0..1).
public static class PowerBarFillControl
{
    static Image bar;

    public static void Initialize(Image image)
    {
        bar = image;
        Fill(0);
    }

    public static void Fill(float podiel)
    {
        if (bar != null) bar.fillAmount = podiel;
    }
}
