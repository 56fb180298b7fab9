/*
 * Replays scripted taps and clicks through the tutorial, then checks status messages, player state
 * and saved tutorial progress. Each test runs some or all of Walk, and after Start, pressing Play
 * must open the level menu.
 */
using System;
using System.Linq;
using MELRONIX.Colors;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest {
	/** The tutorial as a new user plays it: the demo, then each level's hinted taps. **/
	static readonly string[] Walk = {
		"click MenuPlay", "click TutorialOk", "wait 11", "click LevelDone",
		"click TutorialOk", "tap 2 1", "tap 1 1", "click LevelDone",
		"click TutorialOk", "tap 1 1", "tap 2 1", "tap 2 1", "tap 2 2", "click LevelDone",
		"click TutorialOk", "tap 2 1", "tap 0 1", "tap 1 0", "tap 1 2", "click LevelDone",
		"click TutorialOk", "tap 1 1", "tap 1 0", "tap 1 0", "tap 1 2", "click LevelDone",
		"click TutorialOk", "tap 2 1", "tap 1 1", "click Undo",
		"hold", "release",
	};

	[Fact]
	public void TheWholeTutorialEndsSavedAndPlayThenOpensTheLevelMenu() {
		Do(Walk);
		Assert.Contains("popup: That's the end of the tutorial.", Status);
		Do("click TutorialOk");
		// Solution should finish the last level, whose status shows the seventh TUTORIAL_GRATS
		// entry.
		Do(Solution());
		Assert.Contains("grats: " + Config.TUTORIAL_GRATS[6], Status);
		Assert.Equal(20, player.Data.undos);
		Do("click LevelDone");
		Assert.Equal("MENU", player.State);
		// Accepts either the last step index or the full length that leaving by Menu stores.
		Assert.True(Saved.tutorialCurrStep >= Tutorial.TUTOR_STEPS.Length - 1);
		Start();
		Do("click MenuPlay");
		Assert.Equal("MENULEVEL", player.State);
	}

	[Fact]
	public void TapsAreIgnoredWhileTheShowOrderButtonIsAwaited() {
		// Stops just before "hold", so the show-order hint is awaited.
		Do(Walk.Take(Array.IndexOf(Walk, "hold")).ToArray());
		Assert.Contains("hint: hold to show order", Status);
		var before = Board;
		// A tile with steps left is tapped, yet nothing gets selected.
		Do(Tap(Tiles.First(t => t.steps > 0)));
		Assert.Null(player.Field<Tile>("clickedFirst"));
		Do("hold", "release", "click TutorialOk");
		Do(Tap(Tiles.First(t => t.steps > 0)));
		Assert.NotNull(player.Field<Tile>("clickedFirst"));
		// One selected tile alone leaves the board unchanged.
		Assert.Equal(before, Board);
	}

	[Fact]
	public void MenuLeavesTheTutorialForGood() {
		Do("click MenuPlay", "click TutorialOk", "wait 2", "click Menu");
		Assert.Equal("MENU", player.State);
		Assert.Null(GameObject.Find("GoKit"));
		Assert.Equal(Tutorial.TUTOR_STEPS.Length, Saved.tutorialCurrStep);
		Start();
		Do("click MenuPlay");
		Assert.Equal("MENULEVEL", player.State);
	}
}
