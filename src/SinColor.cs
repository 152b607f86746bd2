/*
 * Each frame, fades every child Text and Image between colorA and colorB; ChangeColors swaps the
 * endpoints used.
 */
using UnityEngine;
using UnityEngine.UI;

public class SinColor : MonoBehaviour
{
    [SerializeField] private Color colorA;
    [SerializeField] private Color colorB;
    [SerializeField] private float speed;
	
	void Update ()
    {
	    foreach (Text txt in GetComponentsInChildren<Text>())
        {
            // (sin + 1) / 2 stays in 0..1; with speed π one full A-to-B-to-A cycle takes two
            // seconds.
            txt.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) * 0.5f);
        }
        foreach (Image img in GetComponentsInChildren<Image>())
        {
            img.color = Color.Lerp(colorA, colorB, (Mathf.Sin(speed * Time.time) + 1) * 0.5f);
        }

    }

    public void ChangeColors(Color a, Color b)
    {
        colorA = a;
        colorB = b;
    }
}
