/*
 * Tints swatch images for head and body colours, reachable through the static instance set in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwatchManager : MonoBehaviour 
{
	static SwatchManager swatchManager;
	[SerializeField] private Image[] headColors;
	[SerializeField] private Image[] bodyColors;

	[SerializeField] private Image headHighlight;
	[SerializeField] private Image bodyHighlight;

	void Awake()
	{
		swatchManager = this;
	}

	public static SwatchManager Instance()
	{
		return swatchManager;
	}

	public void SetHeadColor(int colNum, Color color)
	{
		// colNum indexes headColors directly, so it must be within the array's bounds;
		// SetBodyColor has the same rule for bodyColors.
		headColors[colNum].color = color;
	}

	public void SetBodyColor(int colNum, Color color)
	{
		bodyColors[colNum].color = color;
	}

}
