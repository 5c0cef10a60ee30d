using System;
using UnityEngine;

/// <summary>
/// The player: the game's name=value arguments come on the command line, the typed commands on
/// standard input.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Start(args);
		Host.RunCommands(Console.In);
	}
}
