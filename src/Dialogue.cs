/*
 * A scripted conversation: participants speak lines in array order.
 */
using System;
using UnityEngine;

public class Dialogue : MonoBehaviour
{
	public DialogueLine[] lines;
}

[Serializable]
public class DialogueLine
{
	public DialogueParticipant participant;
	public string line;
	public bool shake;
}
