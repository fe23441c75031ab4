// The jobs of the main menu, played through the "MainMenu" scene example/ builds and its typed commands.
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test makes its own Play, disposed at the end by using, and drives it with typed command
/// strings; the helpers below reach the scene through static instances such as
/// PersistentState.Instance and ControlMap.Instance.
/// </summary>
public class MenuTests
{
	// Runs the title sequence out and returns the menu's script.
	static MainMenu ToMenu(Play play)
	{
		// Ten seconds of game time covers the title sequence: TitleSequenceRunsToTheMenu finds the
		// menu shown only after 1 + 4 + 5 = 10 seconds.
		play.Do("wait 10");
		return Object.FindObjectOfType<MainMenu>();
	}

	// A restart on the same save folder; errors so far are checked first, as Reset clears them.
	static void Restart()
	{
		Assert.Empty(EngineHost.Errors);
		EngineHost.Reset();
		// The save folder is kept, so values written through PlayerPrefs or SaveProgress before
		// the restart are read back by the new menu.
		EngineHost.LoadScene("MainMenu");
	}

	/// <summary>
	/// Each read goes through ControlMap.Instance, so after Restart it follows whichever instance
	/// is current.
	/// </summary>
	static ControlMapping Forward { get { return ControlMap.Instance.GetMappingByName("MoveForward"); } }

	[Fact]
	public void TitleSequenceRunsToTheMenu()
	{
		using var play = new Play();
		MainMenu mm = Object.FindObjectOfType<MainMenu>();
		// At 1 s only the company screen shows; at 5 s the title and its "Title" playlist; at 10 s
		// the menu with the "MainMenu" playlist.
		play.Do("wait 1");
		Assert.True(mm.company.activeSelf);
		Assert.False(mm.menu.activeSelf);
		play.Do("wait 4");
		Assert.True(mm.title.activeSelf);
		Assert.Equal("Title", PlaylistController.InstanceByName("PlaylistController1").CurrentPlaylistName);
		play.Do("wait 5");
		Assert.True(mm.menu.activeSelf);
		Assert.Equal("MainMenu", PlaylistController.InstanceByName("PlaylistController1").CurrentPlaylistName);
	}

	[Fact]
	public void OptionsChangeVolumesScreenAndVsync()
	{
		using var play = new Play();
		MainMenu mm = ToMenu(play);
		// Commands run in order in one call; "click VSync" here turns vsync off, which the checks
		// below read as vSyncCount 0.
		play.Do("click Options", "set Music 0.3", "set Effects 0.2", "click Full screen", "click VSync", "click 1920 x 1080");
		Assert.True(mm.options.activeSelf);
		Assert.Equal(0.3f, MasterAudio.PlaylistMasterVolume);
		Assert.Equal(0.2f, MasterAudio.MasterVolumeLevel);
		Assert.True(Screen.fullScreen);
		Assert.Equal(0, QualitySettings.vSyncCount);
		// The default of 1 applies only when the key is missing, so reading 0 shows the menu wrote
		// the pref.
		Assert.Equal(0, PlayerPrefs.GetInt("vSync", 1));
		Assert.Equal(1920, Screen.width);
		Assert.Equal(1080, Screen.height);
		play.Do("click Back");
		Assert.False(mm.options.activeSelf);
		Assert.True(mm.menu.activeSelf);
	}

	[Fact]
	public void RemappedControlIsKeptAndWorksAfterRestart()
	{
		using var play = new Play();
		ToMenu(play);
		// Clicking the button labelled W starts editing MoveForward; the next key, P, becomes its
		// binding and is stored as the KeyCode's int under "ControlMoveForward".
		play.Do("click Options", "click W", "key P");
		Assert.Equal("P", Forward.uiControlMapping.control.text);
		Assert.Equal((int)KeyCode.P, PlayerPrefs.GetInt("ControlMoveForward"));

		Restart();
		ToMenu(play);
		play.Do("click Options");
		Assert.Equal("P", Forward.uiControlMapping.control.text);
		// After the restart P drives MoveForward and the old key W no longer does.
		play.Do("down P", "wait 0.1");
		Assert.True(ControlMap.Instance.Check("MoveForward"));
		play.Do("up P", "down W", "wait 0.1");
		Assert.False(ControlMap.Instance.Check("MoveForward"));
	}

	// A key bound elsewhere moves to the edited control; Escape cancels; Backspace clears.
	[Fact]
	public void ControlEditRules()
	{
		using var play = new Play();
		ToMenu(play);
		ControlMapping backward = ControlMap.Instance.GetMappingByName("MoveBackward");
		// S was MoveBackward's key, so binding it to forward leaves backward at None, labelled
		// "None".
		play.Do("click Options", "click W", "key S");
		Assert.Equal(KeyCode.S, Forward.CurrentMapping);
		Assert.Equal(KeyCode.None, backward.CurrentMapping);
		Assert.Equal("None", backward.uiControlMapping.control.text);
		// The button now reads S; Escape during this edit keeps S bound.
		play.Do("click S", "key Escape");
		Assert.Equal(KeyCode.S, Forward.CurrentMapping);
		Assert.Equal("S", Forward.uiControlMapping.control.text);
		play.Do("click S", "key Backspace");
		Assert.Equal(KeyCode.None, Forward.CurrentMapping);
		// A default of -1 tells a stored None apart from a missing key.
		Assert.Equal((int)KeyCode.None, PlayerPrefs.GetInt("ControlMoveForward", -1));
	}

	[Fact]
	public void CreditsAndUpdatesOpenAndClose()
	{
		using var play = new Play();
		MainMenu mm = ToMenu(play);
		play.Do("click Credits");
		Assert.True(mm.credits.activeSelf);
		Assert.False(mm.menu.activeSelf);
		play.Do("click Back");
		Assert.False(mm.credits.activeSelf);
		Assert.True(mm.menu.activeSelf);

		play.Do("click Updates");
		UiUpdates u = mm.updates.GetComponent<UiUpdates>();
		// Updates open on "Update 2"; Next steps to "Update 1" and Prev returns.
		Assert.StartsWith("Update 2", u.updateBody.text);
		play.Do("click Next");
		Assert.StartsWith("Update 1", u.updateBody.text);
		play.Do("click Prev");
		Assert.StartsWith("Update 2", u.updateBody.text);
		play.Do("click Back");
		Assert.False(mm.updates.activeSelf);
		Assert.True(mm.menu.activeSelf);
	}

	[Fact]
	public void DeleteSavedGameClearsProgress()
	{
		using var play = new Play();
		MainMenu mm = ToMenu(play);
		// Progress and a pref are set directly so the delete has something to clear; the short
		// wait lets the menu show the tutorial button.
		PersistentState.Instance.progress.tutorial = true;
		PersistentState.Instance.MetagameCurrency = 50;
		PersistentState.Instance.SaveProgress();
		PlayerPrefs.SetInt("HighestStageReached", 3);
		play.Do("wait 0.1");
		Assert.True(mm.tutorialButton.gameObject.activeSelf);
		play.Do("click Options", "click Delete saved game", "click Back");
		Assert.False(mm.tutorialButton.gameObject.activeSelf);
		Assert.False(PlayerPrefs.HasKey("HighestStageReached"));

		// The progress loaded after the restart is the cleared one.
		Restart();
		Assert.False(PersistentState.Instance.progress.tutorial);
		Assert.Equal(0, PersistentState.Instance.MetagameCurrency);
	}

	[Fact]
	public void QuitEndsTheProgramAndSavesProgress()
	{
		using var play = new Play();
		ToMenu(play);
		string progress = Path.Combine(play.saveDir, "progress.dat");
		// No progress file exists before Quit, so its presence afterwards shows Quit saved it.
		Assert.False(File.Exists(progress));
		play.Do("click Quit");
		Assert.True(EngineHost.QuitRequested);
		Assert.True(File.Exists(progress));
		// Once quit is requested, a second of waiting runs no frames.
		int frame = Time.frameCount;
		play.Do("wait 1");
		Assert.Equal(frame, Time.frameCount);
	}

	// A line shown over another stays its own full time, the first line's timers neither hiding nor retyping it.
	[Fact]
	public void ChatterLineShownOverAnotherStaysItsFullTime()
	{
		using var play = new Play();
		ToMenu(play);
		ChatterSystem chat = ChatterSystem.Instance;
		// The second line starts at 1 s; it is still shown at 2.5 s and gone by 3.5 s.
		chat.Chatter(null, "A", Color.white, "First line", Vector3.zero);
		play.Do("wait 1");
		chat.Chatter(null, "B", Color.white, "Second line", Vector3.zero);
		play.Do("wait 1.5");
		Assert.True(chat.IsChatterDisplayed());
		Assert.Equal("Second line", chat.chatterLine.text);
		play.Do("wait 1");
		Assert.False(chat.IsChatterDisplayed());
	}

	[Fact]
	public void ContinuePlaysTheIntroThenLoadsTheGame()
	{
		using var play = new Play();
		MainMenu mm = ToMenu(play);
		play.Do("click Continue", "wait 2");
		Assert.False(mm.menuUi.activeSelf);
		Text line = ChatterSystem.Instance.chatterLine;
		Assert.Equal(mm.intro.lines[0].line, line.text);
		play.Do("wait 3");
		// Five seconds in, the first line still shows, so intro lines advance on Space; Space
		// after the third line loads level 1.
		Assert.Equal(mm.intro.lines[0].line, line.text);
		play.Do("key Space", "wait 2");
		Assert.Equal(mm.intro.lines[1].line, line.text);
		play.Do("key Space", "wait 2");
		Assert.Equal(mm.intro.lines[2].line, line.text);
		Assert.Equal(0, Application.loadedLevel);
		play.Do("key Space", "wait 0.2");
		Assert.Equal(1, Application.loadedLevel);
	}
}
