/*
 * Shows a single chatter box with a speaker's name, a portrait on the left or right, and a line
 * typed out character by character. Each line runs as a pair of coroutines: one reveals characters
 * while an outer one waits for typing to end or for a player press, then holds the full line. The
 * outer routine then sets a flag that Update turns into hiding the box. Update refreshes the press
 * flag every frame from Space or the left mouse button. DisplayDialogue feeds a sequence of lines
 * through the same path, showing the next one whenever the box is hidden. It calls back once the
 * last line is gone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChatterSystem : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the last ChatterSystem to wake wins.
	/// </summary>
	static ChatterSystem instance;
	public static ChatterSystem Instance { get { return instance; } }

	public Vector3 shakeAmount;
	public float shakeTime;
	public GameObject chatter;
    public LayoutGroup chatterText;
    public Text chatterName;
    public Text chatterLine;
    public UiChatterPortrait chatterPortrait;
    public UiChatterPortrait chatterPortraitRight;
    public ShipEmote shipEmotePrefab;

    public float chatDisplayTime = 2.0f;
    public float chatTypeSpeed = 0.01f;

	/// <summary>
	/// Deferred hide request, consumed by the next Update so the box closes outside the coroutine.
	/// </summary>
	private bool hideChatter = false;
	private bool typing = false;
	/// <summary>
	/// Overwritten each frame in Update, so it is true only in the frame of a press.
	/// </summary>
	private bool advanceRequested = false;
	/// <summary>
	/// Kept so that a newer line can stop the outer and inner routines of the previous one.
	/// </summary>
	private IEnumerator chatterRoutine;
	private IEnumerator typeRoutine;

    private ShipEmote shipEmote;
	private bool enableChatter = true;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		// A pending hide is cleared before acting so it happens once.
		if (hideChatter) {
			hideChatter = false;
			HideChatter();
		}

		advanceRequested = Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0);
	}

	public bool IsChatterDisplayed()
	{
		return chatter.activeInHierarchy;
	}

	/// <summary>
	/// Refuses when a line is already showing unless interrupt is set. On success it replaces any
	/// existing emote with a fresh one that follows the ship. The name is tinted with the global
	/// colour for the ship's level.
	/// </summary>
	public bool Chatter(AIShip aiShip, string text, Sprite emoteSprite, bool interrupt = false) {
		if (IsChatterDisplayed() == true && interrupt == false)
			return false;

        bool success = Chatter(aiShip.ChatterPersona.portrait, aiShip.GetChatterName(),
                               Global.Instance.levelColors[aiShip.Level], text,
                               aiShip.transform.position, true, true, true);

        if (success) {
			if (shipEmote)
                Destroy(shipEmote.gameObject);
            shipEmote = Instantiate(shipEmotePrefab) as ShipEmote;
            shipEmote.follow = aiShip.transform;
            shipEmote.emote.sprite = emoteSprite;
        }
        return success;
    }
    public bool Chatter(Sprite sprite, string name, Color nameColor, string text,
                        Vector3 soundPosition, bool left=true, bool clearPortraits=true,
                        bool autoAdvance = true)
    {
		if (enableChatter == false)
			return false;
		if (Global.Instance && !Global.Instance.enableHud) {
			return false;
		}

		// The box is activated before the text is set, so IsChatterDisplayed reports true from
		// this call on.
		chatter.SetActive(true);
        chatterName.text = name.Trim();
        chatterName.color = nameColor;
        chatterLine.text = string.Empty;


        if (clearPortraits) {
            chatterPortrait.SetSprite(null);
            chatterPortraitRight.SetSprite(null);
        }
        // The Show trigger fires only when that side had no sprite, so a speaker who stays on
        // screen is not animated in again.
        if (left) {
            if (chatterPortrait.GetSprite() == null) {
                chatterPortrait.animator.SetTrigger("Show");
            }
            chatterPortrait.SetSprite(sprite);
            chatterText.childAlignment = TextAnchor.UpperLeft;
        } else {
            if (chatterPortraitRight.GetSprite() == null) {
                chatterPortraitRight.animator.SetTrigger("Show");
            }

            chatterPortraitRight.SetSprite(sprite);
            chatterText.childAlignment = TextAnchor.UpperRight;
        }



        // Cancels a hide requested by the previous line in this frame, so the new line is not
        // closed at once.
        hideChatter = false;
		// The coroutines of a line still on screen are stopped, so they neither overwrite nor hide
		// this one.
		if (chatterRoutine != null) {
			StopCoroutine(chatterRoutine);
			StopCoroutine(typeRoutine);
		}
		chatterRoutine = TypeChatterAndCheckForInput(text.Trim(), autoAdvance);
		StartCoroutine(chatterRoutine);

        MasterAudio.PlaySound("ChatterLoop");

        return true;
	}

	/// <summary>
	/// With autoAdvance, presses are ignored and the line stays for chatDisplayTime after typing
	/// ends. Without it, a press cuts typing short and a second press closes the line.
	/// </summary>
	IEnumerator TypeChatterAndCheckForInput(string text, bool autoAdvance = true) {
		IEnumerator routine = typeRoutine = TypeChatter(text);
		StartCoroutine(routine);

		if (autoAdvance) {
			while (typing) {
				yield return null;
			}
		} else {
			while (typing && !advanceRequested)
				yield return null;
		}
		
		// The inner routine may still be running when a press cut typing short; stopping it keeps
		// it from overwriting the full text set below.
		StopCoroutine(routine);
		// Clearing the press here matters because the wait below starts in the same frame;
		// otherwise the press that skipped typing would also close the line.
		advanceRequested = false;

		chatterLine.text = text;

		MasterAudio.PauseSoundGroup("ChatterLoop");

        if (autoAdvance) {
            yield return new WaitForSeconds(chatDisplayTime);
		} else {
			while (!advanceRequested)
				yield return null;
		}

		advanceRequested = false;
		hideChatter = true;
	}

	/// <summary>
	/// StartCoroutine runs this up to its first yield, so typing is already true when the outer
	/// routine checks it. Empty text ends with no wait.
	/// </summary>
	IEnumerator TypeChatter(string text) {
		typing = true;

		for (int i = 1; i <= text.Length; i++) {
			// Visible prefix plus the rest wrapped in a fully transparent colour tag, so the line
			// keeps its final layout while typing. For "Hi!" at i = 1 this gives
			// "H<color=#00000000>i!</color>"; at i = 3 the tag wraps an empty string.
			chatterLine.text = text.Substring(0, i);
			chatterLine.text += "<color=#00000000>";
			chatterLine.text += text.Substring(i, text.Length - i);
			chatterLine.text += "</color>";
			yield return new WaitForSeconds(chatTypeSpeed);
		}

		typing = false;
	}

	public delegate void Callback();

	/// <summary>
	/// Runs in the background and returns at once; completion is reported only through the
	/// callback.
	/// </summary>
	public void Dialogue(Dialogue dialogue, Callback callback = null, bool autoAdvance = true) {
		StartCoroutine(DisplayDialogue(dialogue, callback, autoAdvance));
	}

	public void HideChatter()
	{
		chatter.SetActive(false);

        if (shipEmote)
            Destroy(shipEmote.gameObject);
	}

	/// <summary>
	/// Disabling also closes any line on screen.
	/// </summary>
	public void EnableChatter(bool enable) {
		enableChatter = enable;
		if (!enableChatter) {
			HideChatter();
		}
	}
	
    /// <summary>
    /// Polls each frame and shows the next line only once the previous one is hidden. Portraits are
    /// cleared only for the first line, so both sides can stay up during an exchange. If Chatter
    /// refuses a line, the box stays hidden and the loop moves to the next line in the same frame.
    /// </summary>
    IEnumerator DisplayDialogue(Dialogue dialogue, Callback callback = null, bool autoAdvance = true) {
        int currentLine = 0;

        chatter.SetActive(false);

        while (currentLine < dialogue.lines.Length) {
            if (!IsChatterDisplayed()) {
                DialogueLine line = dialogue.lines[currentLine];
                Chatter(line.participant.portrait, line.participant.name, Color.white, line.line,
                        Vector3.zero, line.participant.left, currentLine == 0, autoAdvance);
                if (line.shake) {
                    iTween.ShakePosition(chatter, shakeAmount, shakeTime);
                }
                currentLine++;
            } else {
                yield return null;
            }
        }

        // Waits for the last line to close before the callback.
        while (IsChatterDisplayed()) {
            yield return null;
        }

        if (callback != null) {
            callback();
        }
    }
}
