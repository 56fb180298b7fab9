// The start: a console program in the Unity player's place. It reads commands from standard input
// and prints the screen after each; the player file goes to the folder given as the argument.
using System;
using System.IO;
using UnityEngine;

public static class Program {
	public static void Main(string[] args) {
		var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "garden-puzzle");
		Directory.CreateDirectory(folder);
		var player = new Player(folder);
		Console.WriteLine("Garden Puzzle; the player file is " + player.DataFile + ". Type help for the commands.");
		Console.Write(player.Status());
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
			if (Console.IsInputRedirected) {
				Console.WriteLine("> " + line);
			}
			try {
				var answer = player.Do(line);
				if (answer != null) {
					Console.WriteLine(answer);
				}
				if (answer != Player.Help && line.Trim().Length > 0) {
					Console.Write(player.Status());
				}
			} catch (Exception e) {
				Console.WriteLine("error: " + e);
			}
			if (FrameLoop.QuitRequested) {
				Console.WriteLine("The game quit.");
				break;
			}
		}
	}
}
