/*
 * Checks the board rules on level 1 with the tutorial done, as the constructor sets it up for
 * every test: which taps swap, the row highlight, losing, winning, the undo shop and migration of
 * the saved file.
 */
using System.Linq;
using MELRONIX.Colors;
using UnityEngine;
using Xunit;

/** The rules the game rests on. **/
public class RuleTests : GameTest {
	public RuleTests() {
		TutorialDone();
		Play(1);
	}

	[Fact]
	public void SwapsOnlyInOneLineAndWithStepsLeft() {
		var tiles = Tiles;
		var before = Board;
		var a = tiles.First(t => t.steps > 0);
		// apart shares neither row nor column with a, and spent has 0 steps; neither makes a swap,
		// so the board stays the same and no second plate is held.
		var apart = tiles.First(t => t.steps > 0 && t.row != a.row && t.col != a.col);
		var spent = tiles.First(t => t.steps == 0 && (t.row == a.row || t.col == a.col));
		Do(Tap(a), Tap(apart), Tap(spent));
		Assert.Equal(before, Board);
		Assert.Null(player.Field<Tile>("clickedSecond"));
	}

	[Fact]
	public void APressedPlateHighlightsItsDestinationRow() {
		var tile = Tiles.First(t => t.steps > 0);
		Do("down " + tile.row + " " + tile.col);
		foreach (var side in new[] { player.game.highlighterLeft, player.game.highlighterRight }) {
			var lit = (RectTransform)side.GetComponentsInChildren<Animator>(true).Single(a => a.GetBool("Highlight")).transform;
			// The highlight is a third of the height per row: destRow 1 spans 0.333 to 0.667.
			Assert.Equal(tile.destRow / 3f, lit.anchorMin.y, 3);
			Assert.Equal((tile.destRow + 1) / 3f, lit.anchorMax.y, 3);
		}
	}

	[Fact]
	public void AWrongMoveLosesAndBlocksTapsUntilUndoOrReset() {
		var before = Board;
		Do(WrongMove());
		var lost = Board;
		// A lost board marks the spent plate with "!", and the undo hint is counted once in the
		// saved file.
		Assert.Contains("!", lost);
		Assert.Contains("hint: wrong move", Status);
		Assert.Equal(1, Saved.hintUndoShown);
		// While lost, a tap selects nothing.
		Do(Tap(Tiles.First(t => t.steps > 0)));
		Assert.Null(player.Field<Tile>("clickedFirst"));
		Assert.Equal(lost, Board);
		Do("click Undo");
		Assert.Equal(before, Board);
		Do(WrongMove());
		Do("click Reset");
		Do(Solution());
		Assert.Contains("grats:", Status);
	}

	[Fact]
	public void AWinSavesTheLevelSolvedWithItsMoves() {
		var moves = Solution();
		Do(moves.Take(moves.Length - 2).ToArray());
		Assert.DoesNotContain("grats:", Status);
		Do(moves.Skip(moves.Length - 2).ToArray());
		// The text after "grats: " and before the first three-space gap must be one of
		// Config.GAME_GRATS.
		Assert.Contains(Status.Split('\n').First(line => line.StartsWith("grats: ")).Substring(7).Split("   ")[0], Config.GAME_GRATS);
		var level = player.Theme.levels[0].id;
		Assert.Equal(LevelInfo.SOLVED, Saved.levelInfos[level]);
		// The saved solution holds one move per pair of taps.
		Assert.Equal(moves.Length / 2, Saved.levelSolutions[level].Count());
	}

	[Fact]
	public void UndoWithNoneLeftOpensTheShop() {
		Start(data => data.undos = 0);
		Play(1);
		Do(Solution().Take(2).ToArray());
		var moved = Board;
		Do("click Undo");
		Assert.Equal("GAMEOVERLAY", player.State);
		Assert.Contains("overlay: shop", Status);
		// With no undos left, the board keeps the move.
		Assert.Equal(moved, Board);
	}

	[Fact]
	public void ProgressIsReadBackAndOlderVersionsMigrate() {
		Do(Solution());
		// A file saved as version 1.7 is rewritten as 2.0 and keeps its undos and solved levels,
		// so levels 1 and 2 are open and 3 is locked.
		Start(data => { data.versionMajor = 1; data.versionMinor = 7; data.undos = 33; });
		Assert.Equal(2, Saved.versionMajor);
		Assert.Equal(0, Saved.versionMinor);
		Assert.Equal(33, player.Data.undos);
		Do("click MenuPlay");
		Assert.Contains("levels: 1 2 (3)", Status);
	}
}
