// Stand-in for the helper that shows a file or folder in the system's file browser: it prints the path.
public static class OpenInFileBrowser
{
	public static void Open(string path)
	{
		UnityEngine.Debug.Log("Open in file browser: " + path);
	}
}
