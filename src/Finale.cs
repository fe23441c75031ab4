/*
 * Runs the ending as a chain of timed coroutines. Before it starts, Update makes the kevin
 * animator fire its Peek trigger on a timer. StartFinaleSequence blows up the ship and planet,
 * moves player and camera, clears enemies and plays a random dialogue, whose callback starts the
 * exit and the credits. CreditsDismissed, called from outside, then shows the epilogue.
 * finaleStarted is set in the first step, which stops the peeking and makes a second start do
 * nothing. Waits are fixed seconds, so the timing depends on the animations and sounds they
 * accompany.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

public class Finale : MonoBehaviour
{
	public float peekTime = 8;
	public GameObject explosionPrefab;
	public Vector3 crackShakeAmount;
	public float crackShakeTime;
	public Vector3 explosionShakeAmount;
	public float explosionShakeTime;

	public float explosionCameraSmoothTime = 1;
	public float explosionCameraZ = -40;
	public float dialogueCameraZ = -20;

	public float explosionFadeOutSpeed = 1.5f;
	public float explosionFadeInSpeed = 1.5f;

	[HideInInspector]
	public Vector3 explosionPosition;
	public DialogueList dialogues;

	private GameObject kevin;
	private Animator kevinAnimator;
	private float peekTimer;
	private bool finaleStarted;

	private void Awake ()
	{
		kevin = BackgroundReferences.Instance.kevin;
		kevinAnimator = kevin.GetComponent<Animator>();
		finaleStarted = false;

		peekTimer = peekTime;
	}

	private void Update ()
	{
		if (!finaleStarted && kevinAnimator.GetCurrentAnimatorStateInfo(0).IsName("Default"))
		{
			// The timer only counts down while the animator is in its Default state, so time spent
			// mid-peek is not counted; with peekTime 8, a peek fires after 8 idle seconds and the
			// timer restarts.
			peekTimer = Mathf.Max(0, peekTimer - Time.deltaTime);

			if (peekTimer <= 0)
			{
				kevinAnimator.SetTrigger("Peek");
				peekTimer = peekTime;
			}
		}
	}

	public void StartFinaleSequence ()
	{
		if (!finaleStarted)
		{
			// StartCoroutine runs the sequence up to its first yield at once, so finaleStarted is
			// already true when this returns.
			StartCoroutine(FinaleSequence());
		}
	}

	private IEnumerator FinaleSequence ()
	{
		finaleStarted = true;

		// Hide gameplay elements

		SceneReferences.Instance.cinematic.SetActive(true);

		Global.Instance.playerShip.SetInvincible(true);
		Global.Instance.enablePopulation = false;
		Global.Instance.DisregardPlayerMovement = true;

		// Ship explosion

		Instantiate(explosionPrefab, explosionPosition, Quaternion.identity);
		MasterAudio.PlaySound("Finale SFX");

		// Move camera 1 - Camera tracks toward the ship explosion

		Vector3 cameraLeaveTarget = new Vector3(explosionPosition.x, explosionPosition.y, explosionCameraZ);
		Hashtable cameraLeaveArgs = new Hashtable();
		cameraLeaveArgs.Add("position", cameraLeaveTarget);
		cameraLeaveArgs.Add("time", explosionCameraSmoothTime);
		cameraLeaveArgs.Add("easetype", iTween.EaseType.easeOutQuad);
		// The tween runs on its own while the coroutine goes on to its waits.
		iTween.MoveTo(Camera.main.gameObject, cameraLeaveArgs);

		// Planet cracks

		yield return new WaitForSeconds(4);
		BackgroundReferences.Instance.plutoCracks.SetActive(true);
		iTween.ShakePosition(Camera.main.gameObject, crackShakeAmount, crackShakeTime);

		yield return new WaitForSeconds(5);

		iTween.ShakePosition(Camera.main.gameObject, explosionShakeAmount, explosionShakeTime);

		yield return new WaitForSeconds(1.7f);
		SceneReferences.Instance.screenFader.fadeSpeed = explosionFadeOutSpeed;
		SceneReferences.Instance.screenFader.FadeOut();

		// Planet explodes

		yield return new WaitForSeconds(4);

		// Move camera 2 - Camera moves to the new gameplay position

		float posX, posY, posZ;
		posX = BackgroundReferences.Instance.finalePlayerPos.position.x;
		posY = BackgroundReferences.Instance.finalePlayerPos.position.y;
		// The ship keeps its own z, so only its x and y change.
		posZ = Global.Instance.playerShip.transform.position.z;

		Global.Instance.playerShip.transform.position = new Vector3(posX, posY, posZ);
		Global.Instance.playerShip.transform.rotation = Quaternion.identity;

		posX = BackgroundReferences.Instance.finaleCameraPos.position.x;
		posY = BackgroundReferences.Instance.finaleCameraPos.position.y;
		posZ = dialogueCameraZ;

		Camera.main.transform.position = new Vector3(posX, posY, posZ);

		// Cleanup

		GameObject pluto = BackgroundReferences.Instance.pluto;
		pluto.SetActive(false);

		kevinAnimator.SetTrigger("FinaleBegins");

		Global.Instance.RemoveAllEnemies();

		// Destroy takes effect after the current frame, so the children can be iterated while they
		// are being destroyed.
		foreach (Transform entity in Global.Instance.GameplayEntities.transform)
		{
			Destroy(entity.gameObject);
		}

		// Dialogue

		SceneReferences.Instance.parallaxBackground.SetActive(false);

		// Fades back in only after the new positions are set and the parallax background is
		// hidden.
		SceneReferences.Instance.screenFader.fadeSpeed = explosionFadeInSpeed;
		SceneReferences.Instance.screenFader.FadeIn();

		yield return new WaitForSeconds(9);

		// With int arguments the upper bound is exclusive, so every entry can be picked; the list
		// must hold at least one dialogue.
		int selected = UnityEngine.Random.Range(0, dialogues.list.Length);
		Dialogue dialogue = dialogues.list[selected];

		// StartFinaleSequence2 is handed over as the callback that continues the ending.
		ChatterSystem.Instance.Dialogue(dialogue, StartFinaleSequence2, true);

		MasterAudio.ChangePlaylistByName("PlaylistController1", "FinaleDialogue");
	}

	private void StartFinaleSequence2 ()
	{
		StartCoroutine(FinaleSequence2());
	}

	private IEnumerator FinaleSequence2 ()
	{
		MasterAudio.PlaySound("Finale Kevin Exit");

		yield return new WaitForSeconds(2);

		kevinAnimator.speed = 1;
		kevinAnimator.SetTrigger("Exit");

		yield return new WaitForSeconds(9);

		Global.Instance.playerShip.gameObject.SetActive(false);

		SceneReferences.Instance.cinematic.SetActive(false);
		// Ship history is saved before the credits appear.
		PersistentState.Instance.SaveShipHistory();
		SceneReferences.Instance.credits.SetActive(true);
	}

	public void CreditsDismissed ()
	{
		StartCoroutine(FinaleSequence3());
	}

	private IEnumerator FinaleSequence3 ()
	{
		// Hides the ending sequence/components
		BackgroundReferences.Instance.finalStage.SetActive(false);

		// Setup main menu background without play button
		StageVariation stageVariation = BackgroundReferences.Instance.staticElements.GetComponent<StageVariation>();
		stageVariation.NextRandomSelection();
		// Puts the camera at the origin for the menu background.
		Camera.main.transform.position = Vector3.zero;

		// Shows the epilogue
		BackgroundReferences.Instance.ending.SetActive(true);
		GameObject endingEarth = BackgroundReferences.Instance.endingEarth;
		Animator endingEarthAnimator = endingEarth.GetComponent<Animator>();
		// Plays the Appear animation at 7% of normal speed.
		endingEarthAnimator.speed = 0.07f;
		endingEarthAnimator.SetTrigger("Appear");

		MasterAudio.ChangePlaylistByName("PlaylistController1", "FinaleEpilogue");

		yield return new WaitForSeconds(18);

		SceneReferences.Instance.epilogue.SetActive(true);
		Animator animator = SceneReferences.Instance.epilogue.GetComponentInChildren<Animator>();

		while (true)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

			// A normalizedTime above 1 means the current state has played past its full length;
			// until then the loop checks again each frame.
			if (stateInfo.normalizedTime > 1)
			{
				break;
			}

			yield return null;
		}

		// The earth is hidden only after the epilogue animation has finished.
		endingEarth.SetActive(false);
	}
}
