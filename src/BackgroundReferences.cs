using UnityEngine;

/// <summary>
/// Holds the objects of the background scene for global access. The last instance to run Awake
/// replaces Instance.
/// </summary>
public class BackgroundReferences : MonoBehaviour
{
	public static BackgroundReferences Instance { get; private set; }

	public GameObject tutorialStage;
	public GameObject sandboxStage;
	public GameObject finalStage;
	public GameObject staticElements;
	public GameObject kevin;
	public GameObject pluto;
	public GameObject plutoCracks;
	public GameObject ending;
	public GameObject endingEarth;
	public Transform finalePlayerPos;
	public Transform finaleCameraPos;

	private void Awake()
	{
		Instance = this;
	}
}
