// Stand-in for the Master Audio plug-in: nothing is heard. Sound groups, playlists and volumes are held
// as values (play counts, the variation's volume, the controller's playlist, clip and faded volume).
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio {}

/// <summary>
/// Counts sound requests instead of playing them: each play adds one to PlayCounts for its group
/// and marks a SoundGroupVariation, created once per group under the Instance object, as playing at
/// the asked volume. Playlist calls go to PlaylistController objects found by name, and the two
/// volume getters read PersistentAudioSettings, giving 1 when nothing is saved.
/// </summary>
public class MasterAudio : MonoBehaviour
{
	[System.Serializable]
	public class Playlist
	{
		public string playlistName;
		public AudioClip[] clips;
	}

	public List<Playlist> musicPlaylists = new List<Playlist>();

	public static MasterAudio Instance { get; private set; }
	// Times each sound group was asked to play (host and tests read it).
	public static readonly Dictionary<string, int> PlayCounts = new Dictionary<string, int>();
	static readonly Dictionary<string, SoundGroupVariation> variations = new Dictionary<string, SoundGroupVariation>();

	void Awake()
	{
		Instance = this;
	}

	public static float MasterVolumeLevel
	{
		get { return PersistentAudioSettings.MixerVolume ?? 1f; }
	}

	public static float PlaylistMasterVolume
	{
		get { return PersistentAudioSettings.MusicVolume ?? 1f; }
	}

	internal static Playlist FindPlaylist(string name)
	{
		return Instance == null ? null : Instance.musicPlaylists.Find(p => p.playlistName == name);
	}

	public static SoundGroupVariation Variation(string group)
	{
		SoundGroupVariation v;
		if (!variations.TryGetValue(group, out v) || v == null)
		{
			GameObject go = new GameObject(group);
			if (Instance != null)
				go.transform.SetParent(Instance.transform, false);
			v = go.AddComponent<SoundGroupVariation>();
			variations[group] = v;
		}
		return v;
	}

	static SoundGroupVariation Play(string group, float volume)
	{
		int n;
		PlayCounts.TryGetValue(group, out n);
		PlayCounts[group] = n + 1;
		SoundGroupVariation v = Variation(group);
		v.isPlaying = true;
		v.volume = volume;
		return v;
	}

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f)
	{
		return new PlaySoundResult { ActingVariation = Play(sType, volumePercentage) };
	}

	public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f)
	{
		Play(sType, volumePercentage);
		return true;
	}

	public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans)
	{
		return new PlaySoundResult { ActingVariation = Play(sType, 1f) };
	}

	public static void StopAllOfSound(string sType)
	{
		Variation(sType).isPlaying = false;
	}

	public static void PauseSoundGroup(string sType)
	{
		// Pausing does the same as stopping in this stub, whereas Master Audio's pause lets the
		// group resume where it left off.
		Variation(sType).isPlaying = false;
	}

	// Positional sounds are not tracked per transform, so there is nothing to stop.
	public static void StopAllSoundsOfTransform(Transform sourceTrans) {}

	public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType) {}

	/// <summary>
	/// This stub ignores playFirstClip, so the controller always starts its first clip; Master
	/// Audio starts playback only when playFirstClip is true.
	/// </summary>
	public static void ChangePlaylistByName(string playlistControllerName, string playlistName, bool playFirstClip = true)
	{
		PlaylistController c = PlaylistController.InstanceByName(playlistControllerName);
		if (c != null)
			c.ChangePlaylist(playlistName);
	}

	public static void StopAllPlaylists()
	{
		foreach (PlaylistController c in PlaylistController.Instances)
			c.StopPlaylist();
	}
}

public class PlaySoundResult
{
	public SoundGroupVariation ActingVariation { get; set; }
}

public class SoundGroupVariation : MonoBehaviour
{
	public bool isPlaying;
	public float volume = 1f;

	public void AdjustVolume(float volumePercentage)
	{
		volume = volumePercentage;
	}
}

public class PlaylistController : MonoBehaviour
{
	public bool loopPlaylist = true;

	internal static readonly List<PlaylistController> Instances = new List<PlaylistController>();

	float volume = 1f;
	float fadeTarget, fadeSpeed;

	public string CurrentPlaylistName { get; private set; }
	public AudioClip CurrentPlaylistClip { get; private set; }
	public bool IsPlaying { get; private set; }
	public bool IsFading { get; private set; }

	public float PlaylistVolume
	{
		get { return volume; }
		set { volume = value; IsFading = false; }
	}

	void Awake()
	{
		Instances.Add(this);
	}

	void OnDestroy()
	{
		Instances.Remove(this);
	}

	public static PlaylistController InstanceByName(string playlistControllerName, bool errorIfNotFound = true)
	{
		PlaylistController c = Instances.Find(p => p.name == playlistControllerName);
		if (c == null && errorIfNotFound)
			Debug.LogError("No PlaylistController named '" + playlistControllerName + "'");
		return c;
	}

	public void ChangePlaylist(string playlistName)
	{
		MasterAudio.Playlist p = MasterAudio.FindPlaylist(playlistName);
		if (p == null)
			Debug.LogWarning("No playlist named '" + playlistName + "'");
		CurrentPlaylistName = playlistName;
		CurrentPlaylistClip = p != null && p.clips != null && p.clips.Length > 0 ? p.clips[0] : null;
		IsPlaying = true;
	}

	public void StopPlaylist()
	{
		IsPlaying = false;
	}

	public void FadeToVolume(float targetVolume, float fadeTime)
	{
		if (fadeTime <= 0f)
		{
			PlaylistVolume = targetVolume;
			return;
		}
		fadeTarget = targetVolume;
		fadeSpeed = Mathf.Abs(targetVolume - volume) / fadeTime;
		IsFading = true;
	}

	void Update()
	{
		if (!IsFading)
			return;
		float step = fadeSpeed * Time.deltaTime;
		if (Mathf.Abs(fadeTarget - volume) <= step)
		{
			volume = fadeTarget;
			IsFading = false;
		}
		else
			volume += fadeTarget > volume ? step : -step;
	}
}

public static class PersistentAudioSettings
{
	public static float? MusicVolume
	{
		get { return Get("MusicVolume"); }
		set { Set("MusicVolume", value); }
	}

	public static float? MixerVolume
	{
		get { return Get("MixerVolume"); }
		set { Set("MixerVolume", value); }
	}

	// PlayerPrefs holds the float's bits as an int, so the value comes back exactly.
	static float? Get(string key)
	{
		return PlayerPrefs.HasKey(key) ? System.BitConverter.Int32BitsToSingle(PlayerPrefs.GetInt(key)) : (float?)null;
	}

	static void Set(string key, float? value)
	{
		if (value.HasValue)
			PlayerPrefs.SetInt(key, System.BitConverter.SingleToInt32Bits(value.Value));
		else
			PlayerPrefs.DeleteKey(key);
	}
}
