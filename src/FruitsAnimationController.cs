/*
 * Plays a fruit gain or loss animation: a signed number label plus several fruit copies flying
 * into or out of the basket object. The fruit count comes from GetFruitsCount, and the
 * FruitController on each copy does the movement.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class FruitsAnimationController : MonoBehaviour {

    public MinMax fruitsRange;

    public GameObject[] fruits;
    public Text text;
    public GameObject kosik;
    public Camera cam;

    public Color removeColor;
    public Color addColor;

    Vector2 startPos = Vector2.zero;
    Vector2 endPos = Vector2.zero;

    public void Initialize (int number)
    {
        text.text = string.Empty;

        // A gain flies fruits from a random point to the basket and prefixes "+"; a loss flies
        // from the basket to a random point. Zero leaves both ends at zero, so both are random and
        // the label color is unchanged.
        if (number > 0)
        {
            text.color = addColor;
            endPos = kosik.transform.position;
            text.text = "+";
        }
        else if (number < 0 )
        {
            text.color = removeColor;
            startPos = kosik.transform.position;
        }
        // A negative number already carries its minus sign.
        text.text += number;

        int pocetOvoci = GetFruitsCount(number);

        if (cam == null)
        {
            cam = Camera.main;
        }

        for (int i = 0; i < pocetOvoci; i++)
        {
            // Copies are parented here, so FruitController destroys this whole object when a fruit
            // arrives.
            GameObject ovocie = Instantiate(fruits[UnityEngine.Random.Range(0, fruits.Length)], transform);
            ovocie.GetComponent<FruitController>().Initialize(startPos, endPos, cam);
        }
        // The template objects are destroyed after cloning.
        foreach (GameObject item in fruits)
        {
            Destroy(item);
        }

        text.GetComponent<Animation>().Play("FruitsText");
    }
    /// <summary>
    /// Scales the signed amount into bands. Examples: 30 gives 30/20=1; 300 gives 300/80=3; 1000
    /// gives 4, raised to 5; 5000 gives 12, capped at 10. Any negative amount falls in the first
    /// band and clamps to 1. Every int hits a band, so the initial 5 is always overwritten.
    /// </summary>
    int GetFruitsCount (int fruits)
    {
        int count = 5;

        if (fruits < 50)
        {
            count = fruits / 20;
            count = Mathf.Clamp(count, 1, 2);
        }
       else if (fruits >= 50 && fruits < 500)
        {
            count = fruits / 80;
            count = Mathf.Clamp(count, 2, 5);
        }
        else if (fruits >=500 && fruits <2000)
        {
            count = fruits / 250;
            count = Mathf.Clamp(count, 5, 7);
        }
        else if (fruits >= 2000)
        {
            count = fruits / 400;
            count = Mathf.Clamp(count, 7, 10);
        }

        return count;
    }
}

[Serializable]
public class MinMax
{
    public int min;
    public int max;
}
