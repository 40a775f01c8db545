// The start: does the host's part and no more. It runs the engine stand-in's frame loop and reads typed commands
// from standard input, one a line (README, "Player").
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Engine.SetDataFolder(args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "data"));
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			switch (words[0])
			{
				case "wait":
					Engine.Run(words.Length > 1 ? float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture) : 1f);
					break;
				case "quit":
					Engine.Quit();
					break;
				default:
					Console.WriteLine("unknown command: " + words[0]);
					break;
			}
		}
		if (!Engine.QuitRequested)
			Engine.Quit();
	}
}
