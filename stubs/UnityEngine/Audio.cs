// Stand-in for Unity's audio types (AudioClip, AudioSource, AudioListener), written from the calls in src/.
// No sound is played; the values are held.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
	}

	public static class AudioListener
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
