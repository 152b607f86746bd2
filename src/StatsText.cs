/*
 * Holds a serialized Text reference; enabling the component runs no code.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsText : MonoBehaviour 
{
	[SerializeField] private Text text;
	
	void OnEnable()
	{
	}
}
