// A run of the start program for one test: a fresh save folder, the engine reset, the scenes that
// example/ registers, and its typed-command device writing to a buffer.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
	public readonly string saveDir = Path.Combine(Path.GetTempPath(), "shipbuilder-test-" + Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();
	readonly Device device;

	public Play(string scene = "MainMenu")
	{
		Environment.SetEnvironmentVariable("GAME_SAVE_DIR", saveDir);
		EngineHost.Reset();
		Program.RegisterScenes();
		device = new Device(output);
		if (scene != null)
			EngineHost.LoadScene(scene);
	}

	// Runs the commands, one a line, and returns what they printed.
	public string Do(params string[] lines)
	{
		output.GetStringBuilder().Clear();
		foreach (string line in lines)
			device.Execute(line);
		return output.ToString();
	}

	public void Dispose()
	{
		string[] errors = EngineHost.Errors.ToArray();
		EngineHost.Reset();
		Directory.Delete(saveDir, true);
		Assert.Empty(errors);
	}
}
