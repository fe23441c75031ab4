/*
 * Backs the options screen. On Awake, sliders and toggles are set from the current audio, screen
 * and vsync state, and one toggle per supported resolution is built into a toggle group. UI events
 * write changes back: volumes go to PersistentAudioSettings, and vsync goes to the "vSync"
 * PlayerPrefs key that MainMenu reads at startup.
 */
using UnityEngine;
using UnityEngine.UI;

public class Options : MonoBehaviour {

	public Slider musicVolume;
	public Slider sfxVolume;
	public Toggle fullscreenToggle;
	public Toggle vsyncToggle;
	public ToggleGroup resolutionOptions;
	public UiResolutionOption resolutionOptionPrefab;

	public float sfxVolumeDefault = 0.6f;
	public float musicVolumeDefault = 0.4f;

	[HideInInspector]
	public bool currentlyEditingControl;

	private static Options instance;
	public static Options Instance {
		get {
			return instance;
		}
	}

	void Awake() {
		instance = this;

		sfxVolume.value = MasterAudio.MasterVolumeLevel;
		musicVolume.value = MasterAudio.PlaylistMasterVolume;

		foreach (var res in Screen.resolutions) {
			UiResolutionOption option = Instantiate(resolutionOptionPrefab) as UiResolutionOption;
			option.transform.SetParent(resolutionOptions.transform, false);
			option.toggle = option.GetComponent<Toggle>();
			option.toggle.group = resolutionOptions;
			option.res = res;
			option.label.text = "" + res.width + " x " + res.height;
		}

		fullscreenToggle.isOn = Screen.fullScreen;
		vsyncToggle.isOn = QualitySettings.vSyncCount != 0;
	}

	public void ResetToDefaults() {
		sfxVolume.value = sfxVolumeDefault;
		SetSfxVolume();
		musicVolume.value = musicVolumeDefault;
		SetMusicVolume();
	}

	public void SetMusicVolume() {
		PersistentAudioSettings.MusicVolume = musicVolume.value;
	}

	public void SetSfxVolume() {
		PersistentAudioSettings.MixerVolume = sfxVolume.value;
	}
	
	/// <summary>
	/// Reset writes fresh empty save files, and DeleteAll removes every PlayerPrefs key, including
	/// vSync and Tutorial, before the volumes return to their defaults.
	/// </summary>
	public void DeleteSavedGame() {
		PersistentState.Instance.Reset();
		PlayerPrefs.DeleteAll();
		ResetToDefaults();
	}

	/// <summary>
	/// Both toggle handlers ignore their argument and read the toggle itself.
	/// </summary>
	public void ToggleFullscren(bool value) {
		Screen.fullScreen = fullscreenToggle.isOn;
	}

	public void ToggleVsync(bool value) {
		QualitySettings.vSyncCount = vsyncToggle.isOn ? 1 : 0;
		PlayerPrefs.SetInt("vSync", QualitySettings.vSyncCount);
	}
}
