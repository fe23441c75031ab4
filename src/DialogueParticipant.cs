/*
 * Portrait, display name and screen side for one dialogue speaker.
 */
using UnityEngine;

public class DialogueParticipant : MonoBehaviour
{
	public Sprite portrait;
	public string name;
	public bool left = true;
}
