using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MELRONIX.Colors;
using Xunit;

/** Drives the example's scene: a fresh world and player folder for each test. **/
public abstract class GameTest : IDisposable {
	protected string folder = Path.Combine(Path.GetTempPath(), "garden-test-" + Guid.NewGuid());
	protected Player player;

	protected GameTest() {
		UserConfig.Debug = false;
		UserConfig.ShowFPS = false;
		UserConfig.TUTORIAL_SET_SOLVED = false;
		UserConfig.APP_STARTSTATE = Game.State.MENU;
		UserConfig.LOG_IAP = false;
		Reign.InAppPurchaseAPI.Paid.Clear();
		Directory.CreateDirectory(folder);
		Start();
	}

	public void Dispose() {
		Directory.Delete(folder, true);
	}

	/** Starts the game again on the same folder, after changing the saved player file if asked. **/
	protected void Start(Action<PlayerData> edit = null) {
		if (edit != null) {
			var data = Saved;
			edit(data);
			PlayerData.savePlayerData(data, player.DataFile);
		}
		// The ad controller keeps its banner in statics for the whole run; a new world needs a new one.
		typeof(AdController).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		player = new Player(folder);
	}

	protected PlayerData Saved { get { return PlayerData.loadPlayerData(player.DataFile); } }
	protected Tile[] Tiles { get { return player.Field<Tile[]>("tiles"); } }
	protected string Status { get { return player.Status(); } }

	/** The rows of the board on the screen. **/
	protected string Board {
		get { return string.Join("\n", Status.Split('\n').Where(line => line.StartsWith("  row "))); }
	}

	protected void TutorialDone(Action<PlayerData> edit = null) {
		Start(data => {
			data.tutorialCurrStep = Tutorial.TUTOR_STEPS.Length - 1;
			if (edit != null) {
				edit(data);
			}
		});
	}

	protected void Do(params string[] commands) {
		foreach (var command in commands) {
			Assert.Null(player.Do(command));
		}
	}

	protected void Play(int level) {
		Do("click MenuPlay", "level " + level);
		Assert.Equal("GAME", player.State);
	}

	protected string Tap(Tile tile) {
		return "tap " + tile.row + " " + tile.col;
	}

	/** The taps that solve the board from where it stands. **/
	protected string[] Solution() {
		var taps = new List<string>();
		Assert.True(search(Tiles.Select(t => new Tile(t.row, t.col, t.steps, t.destRow, null)).ToArray(), taps));
		return taps.ToArray();
	}

	static bool search(Tile[] tiles, List<string> taps) {
		if (tiles.All(t => t.steps == 0)) {
			return true;
		}
		foreach (var a in tiles) {
			foreach (var b in tiles.Where(b => b != a && a.steps > 0 && b.steps > 0 && (a.row == b.row || a.col == b.col))) {
				taps.Add("tap " + a.row + " " + a.col);
				taps.Add("tap " + b.row + " " + b.col);
				swap(a, b, -1);
				bool solved = (a.steps > 0 || a.row == a.destRow) && (b.steps > 0 || b.row == b.destRow) && search(tiles, taps);
				swap(a, b, 1);
				if (solved) {
					return true;
				}
				taps.RemoveRange(taps.Count - 2, 2);
			}
		}
		return false;
	}

	static void swap(Tile a, Tile b, int steps) {
		int row = a.row, col = a.col;
		a.row = b.row;
		a.col = b.col;
		b.row = row;
		b.col = col;
		a.steps += steps;
		b.steps += steps;
	}

	/** Two taps that leave the first plate at 0 steps outside its row. **/
	protected string[] WrongMove() {
		var tiles = Tiles;
		var a = tiles.First(t => t.steps == 1 && tiles.Any(b => b != t && b.steps > 0 && (b.row == t.row || b.col == t.col) && b.row != t.destRow));
		var other = tiles.First(b => b != a && b.steps > 0 && (b.row == a.row || b.col == a.col) && b.row != a.destRow);
		return new[] { Tap(a), Tap(other) };
	}
}
