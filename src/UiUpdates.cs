/*
 * Pages through update notes stored as text assets, starting at the last one and wrapping at both
 * ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiUpdates : MonoBehaviour
{
	public TextAsset[] textFiles;
	public Text updateBody;

	int current;

	void Awake()
	{
		// Needs at least one text file, since it starts on the last entry.
		current = textFiles.Length - 1;
		UpdateText();
	}

	void UpdateText()
	{
		updateBody.text = textFiles[current].text;
	}

	public void Prev()
	{
		// Stepping back from the first entry wraps to the last one.
		current--;
		if (current < 0)
		{
			current = textFiles.Length - 1;
		}
		UpdateText();
	}

	public void Next()
	{
		current = (current + 1) % textFiles.Length;
		UpdateText();
	}
}
