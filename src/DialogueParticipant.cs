using UnityEngine;

public class DialogueParticipant : MonoBehaviour
{
	/// <summary>
	/// left places the portrait on the left side and is on by default.
	/// </summary>
	public Sprite portrait;
	public string name;
	public bool left = true;
}
