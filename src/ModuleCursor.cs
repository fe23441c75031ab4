/*
 * Holds four corner sprite renderers assigned in the inspector.
 */
using UnityEngine;

public class ModuleCursor : MonoBehaviour {

	public SpriteRenderer topLeft;
	public SpriteRenderer topRight;
	public SpriteRenderer bottomLeft;
	public SpriteRenderer bottomRight;
}
