using System;
using System.IO;
using UnityEngine;
using Xunit;

// The stand-in's world is one per process: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the start does and drives it as a player: clicks on what the screen shows,
/// keys, and game time.
/// </summary>
public static class Play
{
	/// <summary>A new player: no saved championship, the game's arguments as on the command line.</summary>
	public static void Start(params string[] args)
	{
		Host.PrefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");
		Load(args);
	}

	/// <summary>Quits (writing PlayerPrefs) and starts the program again on the same prefs.</summary>
	public static void Restart(params string[] args)
	{
		PlayerPrefs.Save();
		Load(args);
	}

	static void Load(string[] args)
	{
		Host.Reset();
		Scenes.Start(args);
		Host.Run(0.1f);
	}

	public static Host.Drawn Find(string text)
	{
		return Host.Screen.FindLast(d => d.Text != null && d.Text.Contains(text));
	}

	public static bool Shows(string text)
	{
		return Find(text) != null;
	}

	/// <summary>Clicks the middle of the button that shows this text, then lets a frame pass.</summary>
	public static void Click(string text)
	{
		Host.Drawn button = Host.Screen.FindLast(d => d.Kind == "button" && d.Text != null && d.Text.Contains(text));
		Assert.True(button != null, "no button " + text + " in:\n" + Host.ScreenText());
		Host.Click(button.Rect.x + button.Rect.width / 2, button.Rect.y + button.Rect.height / 2);
		Host.Run(0.1f);
	}
}
