// The start: registers the three scenes, loads "MainMenu" and plays the commands read from standard input
// (Device.cs lists them). At the end of input the application quits, so OnApplicationQuit saves.
using System;
using UnityEngine;

public static class Program
{
	static bool registered;

	// Scene indices follow this order: MainMenu 0, default 1, Background 2.
	public static void RegisterScenes()
	{
		if (registered)
			return;
		registered = true;
		EngineHost.RegisterScene("MainMenu", MainMenuScene.Build);
		EngineHost.RegisterScene("default", GameScene.Build);
		EngineHost.RegisterScene("Background", BackgroundScene.Build);
	}

	public static int Main(string[] args)
	{
		RegisterScenes();
		EngineHost.LoadScene("MainMenu");
		Device device = new Device(Console.Out);
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			try
			{
				device.Execute(line);
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + line + ": " + e);
			}
		}
		if (!EngineHost.QuitRequested)
			Application.Quit();
		return 0;
	}
}
