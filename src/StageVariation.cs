using UnityEngine;


public class StageVariation : MonoBehaviour {

	// Each of these two lists should have the same number of elements,
	//  corresponding to the number of stages in the game.
	// The first list contains the GameObjects that will only
	//  be arrayed in that particular stage.
	// The second list contains the GameObjects that will be
	//  random arrayed in that particular stage.
	public GameObject[] stageSpecificObjects;
	public GameObject[] randomlySelectedObjects;
	
	private int randomSelection = 0;

	/// <summary>
	/// Subscription follows enable and disable, so a disabled object gets no stage changes. It is
	/// skipped when no Global instance exists.
	/// </summary>
	protected void OnEnable () {
		if (Global.Instance == null)
			return;
		Global.Instance.OnStageChange += OnStageChange;
	}
	
	protected void OnDisable() {
		if (Global.Instance == null)
			return;
		Global.Instance.OnStageChange -= OnStageChange;
	}

	protected void Awake() {
		if (Global.Instance == null)
			return;
		DisableStageSpecificObjects();
		DisableRandomlySelectedObjects();
	}
	
	/// <summary>
	/// The stage is used directly as an index, so stageSpecificObjects needs an entry per stage. A
	/// null entry shows nothing. Sandbox mode keeps the current scenery.
	/// </summary>
	public void OnStageChange(int stage) {
		if (Global.Instance.SandboxMode)
			return;
		DisableStageSpecificObjects();
		GameObject stageObject = stageSpecificObjects[stage];
		if (stageObject) {
			stageObject.SetActive(true);
		}
		RandomSelection();
	}

	public void RandomSelection() {
		DisableRandomlySelectedObjects();
		// The maximum is exclusive, so any entry can be picked. The array needs at least one
		// entry.
		randomSelection = Random.Range(0, randomlySelectedObjects.Length);
		GameObject randomObject = randomlySelectedObjects[randomSelection];
		if (randomObject) {
			randomObject.SetActive(true);
		}
	}

	public void NextRandomSelection() {
		DisableRandomlySelectedObjects();
		// Cycles with wraparound: with 3 entries, 2 goes to 0.
		randomSelection = (randomSelection + 1) % randomlySelectedObjects.Length;
		print (randomSelection);
		GameObject randomObject = randomlySelectedObjects[randomSelection];
		if (randomObject) {
			randomObject.SetActive(true);
		}
	}

	private void DisableStageSpecificObjects() {
		for (int i = 0; i < stageSpecificObjects.Length; ++i) {
			if (stageSpecificObjects[i] != null) {
				stageSpecificObjects[i].SetActive(false);
			}
		}
	}

	private void DisableRandomlySelectedObjects() {
		for (int i = 0; i < randomlySelectedObjects.Length; ++i) {
			if (randomlySelectedObjects[i] != null) {
				randomlySelectedObjects[i].SetActive(false);
			}
		}
	}
}
