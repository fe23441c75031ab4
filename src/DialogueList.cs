/// <summary>
/// A serializable struct whose only content is one Dialogue array.
/// </summary>
[System.Serializable]
public struct DialogueList
{
	public Dialogue[] list;
}
