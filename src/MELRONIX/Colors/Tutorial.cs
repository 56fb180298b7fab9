/*
 * Runs a scripted tutorial on nine tile objects, using GoKit tweens and Unity UI objects that the
 * caller passes in. Each step function in TUTOR_STEPS first shadows every tile except the ones to
 * tap. It then slides in a hint label, may animate a pointing hand, and returns a pair of ints.
 * For single-tile steps that pair is the highlighted tile's row and column; otherwise its first
 * value is -1. Each popup function in TUTORIAL_POPUPS raises the animator's Show flag and fills in
 * the popup's text and illustration. The hand animation and the scripted swap demo are held in
 * static fields, so stop() can destroy them, and handTo destroys the old hand flow before building
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace MELRONIX.Colors {
	public static class Tutorial {
		/** The hint/info tutorial description text. **/
		public delegate Util.Tuple<int, int> TutorialStep(
			GameObject hintbox,
			GameObject infobox,
			GameObject hand,
			GameObject[] showTiles,
			GameObject undoHint,
			GameObject showHint,
			GameObject undoButton,
			GameObject showButton
		);

		/** The tutorial popup and illustration. **/
		public delegate void TutorialPopup(
			GameObject popup,
			Animator popupAnimator,
			Texture illustration
		);

		/** Keeps track of the swap animation so it can be destroyed if needed. **/
		private static GoTweenChain swapChain = null;

		/** Keeps track of the hand animation so it can be destroyed if needed. **/
		private static GoTweenFlow handFlow = null;


		/** Show only the specified tiles, all others will be shadowed. **/
		private static void showOnly(GameObject[] showTiles, int[] showIdxs) {
			// Every tile is shadowed first, and then the listed indices are cleared; doing it the
			// other way round would leave the listed tiles shadowed too. An empty index array
			// shadows the whole board, and any index at or above showTiles.Length throws.
			foreach (var tile in showTiles) {
				tile.GetComponent<Animator>().SetBool("ShowShadowed", true);
			}
			foreach (var idx in showIdxs) {
				showTiles[idx].GetComponent<Animator>().SetBool("ShowShadowed", false);
			}
		}

		/** Move the hand over the first tile and tap it and tap the others. **/
		private static void handTo(GameObject hand, GameObject[] tiles) {
			// The resting spot is offset from the first tile by -1.25 of its width and height, and
			// every tap target by -0.5, always measured with the first tile's size.
			var dx = -1.25f; //<-- x correction
			var dy = -1.25f; //<-- y correction
			var dxTap = -0.5f; //<-- x correction for tapping
			var dyTap = -0.5f; //<-- y correction for tapping
			// Timeline in seconds: the fade in starts at delay=1 and lasts 0.75, the k-th tile
			// (counting from 0) is reached by a 0.5 s move starting at 1 + k, and the fade out
			// follows the last move slot. With two tiles the hand moves at 1 s and 2 s and fades
			// from 3 s to 3.5 s.
			var delay = 1f; const float clickFlasingTimeScale = 0.75f;
			var tapOffset = 0.5f; const float offset = 1f;
			var fadeTime = 0.5f;

			hand.SetActive(true);
			var img = hand.transform.FindChild("Image").GetComponent<UnityEngine.UI.RawImage>();
			// The image starts fully transparent so the first tween can fade it in from zero.
			img.color = new Color(1f, 1f, 1f, 0f);

			var t0 = tiles[0].GetComponent<RectTransform>();
			// The start is placed relative to tiles[0], so an empty tiles array throws here.
			hand.transform.localPosition = t0.transform.localPosition
				+ new Vector3(dx*t0.rect.width, dy*t0.rect.height);
			hand.transform.localScale = new Vector3(1f, 1f);

			// Only one hand animation runs at a time: the previous flow is destroyed before the
			// static reference is replaced, so stop() always reaches the current one.
			if (handFlow != null) { handFlow.destroy(); }
			handFlow = new GoTweenFlow(new GoTweenCollectionConfig() { iterations = 1 });
			handFlow.insert(delay,
				new GoTween(
					img,
					clickFlasingTimeScale,
					new GoTweenConfig()
						.colorProp("color", Color.white)
						.setEaseType(GoEaseType.SineIn)
				)
			);

			var timeOffset = 0f;
			// Each move is inserted into the same flow at an absolute time one second apart, so
			// the moves play in order while the fade in overlaps the first one.
			foreach (var tile in tiles) {
				handFlow.insert(delay+timeOffset,
					new GoTween(
						hand.transform,
						tapOffset,
						new GoTweenConfig()
							.position(tile.transform.position + new Vector3(dxTap*t0.rect.width, dyTap*t0.rect.height))
							.setEaseType(GoEaseType.SineIn)
					)
				);
				timeOffset += offset;
			}

			// timeOffset now equals the number of tiles in seconds, so the fade out begins right
			// after the last move slot.
			handFlow.insert(delay+timeOffset,
				new GoTween(
					img,
					fadeTime,
					new GoTweenConfig()
						.colorProp("color", new Color(1f, 1f, 1f, 0f))
						.setEaseType(GoEaseType.SineIn)
				)
			);

			handFlow.play();
		}

		/** Move the hint box to the position of the tile and display text. **/
		public static void hintTo(GameObject hintbox, string text, RectTransform posRect, float dy0, float dy1,
				float autohideDelay = 0f, float delay = 0f) {
			const float fadeTime = 0.5f;

			hintbox.SetActive(true);
			var txt = hintbox.GetComponentInChildren<UnityEngine.UI.Text>();
			txt.text = text;

			// The box rests dy1 tile heights from posRect, and the from-tween below slides it
			// there from the dy0 offset. With the dy0=-0.8 and dy1=-0.3 used by the tile steps, it
			// rises from 0.8 to 0.3 tile heights below the tile's centre.
			hintbox.transform.position = posRect.transform.position
				+ new Vector3(0f, dy1*posRect.rect.height);
			var panel = hintbox.transform.Find("Panel");
			var panelImg = panel.GetComponent<UnityEngine.UI.Image>();
			var hintTxt = hintbox.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
			// The panel and text start at alpha 0, and the fade-in targets are built from these
			// same colours with alpha set back to 1.
			panelImg.color = Util.setAlpha(panelImg.color, 0f);
			hintTxt.color = Util.setAlpha(hintTxt.color, 0f);

			// Unlike the hand flow, this flow is not kept in a static field, so stop() has no
			// reference to it.
			var flow = new GoTweenFlow();
			flow.insert(delay,
				new GoTween(
					panelImg,
					fadeTime,
					new GoTweenConfig()
						.colorProp("color", Util.setAlpha(panelImg.color, 1f))
						.setEaseType(GoEaseType.SineIn)
				)
			);
			flow.insert(delay,
				new GoTween(
					hintTxt,
					fadeTime,
					new GoTweenConfig()
						.colorProp("color", Util.setAlpha(hintTxt.color, 1f))
						.setEaseType(GoEaseType.SineIn)
				)
			);

			// setIsFrom makes this tween run from the dy0 offset to the position set above.
			flow.insert(delay,
				new GoTween(
					hintbox.transform,
					fadeTime,
					new GoTweenConfig()
						.position(posRect.transform.position + new Vector3(0f, dy0*posRect.rect.height))
						.setIsFrom()
				)
			);

			// Zero, the default that every caller in this class leaves in place, keeps the hint on
			// screen; a non-zero value schedules the fade out autohideDelay seconds after the fade
			// in begins.
			if (autohideDelay != 0) {
				flow.insert(delay+autohideDelay,
					new GoTween(
						panelImg,
						fadeTime,
						new GoTweenConfig()
							.colorProp("color", Util.setAlpha(panelImg.color, 0f))
							.setEaseType(GoEaseType.SineIn)
					)
				);
				flow.insert(delay+autohideDelay,
					new GoTween(
						hintTxt,
						fadeTime,
						new GoTweenConfig()
							.colorProp("color", Util.setAlpha(hintTxt.color, 0f))
							.setEaseType(GoEaseType.SineIn)
					)
				);

				flow.insert(delay+autohideDelay,
					new GoTween(
						hintbox.transform,
						fadeTime,
						new GoTweenConfig()
							.position(posRect.transform.position + new Vector3(0f, dy1*posRect.rect.height))
							.setIsFrom()
					)
				);
			}

			flow.play();
			// The flow is set to remove itself when it completes, since no reference to it is
			// kept.
			flow.autoRemoveOnComplete = true;
		}

		/** Display text in the info display. **/
		private static void setInfobox(GameObject infobox, string text) {
			infobox.SetActive(true);
			var txt = infobox.GetComponentInChildren<UnityEngine.UI.Text>();
			txt.text = text;
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorGrats(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// This is the closing step of each group in TUTOR_STEPS. It hides the hint box, the
			// hand and both button hints but leaves the tile shadowing as the previous step set
			// it. It returns -1 first because no tile is singled out.
			hintbox.SetActive(false);
			hand.SetActive(false);
			undoHint.SetActive(false);
			showHint.SetActive(false);
			return new Util.Tuple<int, int>(-1, 0);
		}



		/** Show tutorial popup. **/
		public static void popupIntro(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			// Every popup function follows this pattern: raise the Show flag, then replace the
			// text of the Text child and the texture of Image/IllustrationImage. Transform.Find
			// returns null for a missing path, so the popup layout must contain both children.
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"\"Garden Puzzle\" is a game about collecting produce.\nLet's take a look!";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorForeplay(
				Tile[] tiles, GameObject[] showTiles,
				Action<UnityEngine.EventSystems.BaseEventData, Tile> onPointerDown,
				Action<UnityEngine.EventSystems.BaseEventData, Tile> onPointerUp,
				GameObject hand) {
			// These are pairs of indices into tiles, tapped first then second; the seven swaps are
			// replayed through the caller's own pointer handlers, so the board reacts as if a
			// player had tapped.
			var swap = new List<Util.Tuple<int, int>>() {
				new Util.Tuple<int, int>(2, 4),
				new Util.Tuple<int, int>(2, 5),
				new Util.Tuple<int, int>(0, 4),
				new Util.Tuple<int, int>(0, 3),
				new Util.Tuple<int, int>(8, 1),
				new Util.Tuple<int, int>(8, 7),
				new Util.Tuple<int, int>(8, 6),
			};

			// Each swap adds 0.01 + 0.3 + 0.5 + 0.01 + 0.5 = 1.32 s to the chain, so with the 0.7
			// s lead-in the whole demo spans 0.7 + 7 × 1.32 = 9.94 s.
			var popAndDrop = 0.01f;
			var pickTime = 0.3f;
			var delay = 0.7f;
			var betweenTime =0.5f;

			var tweenConfig = new GoTweenConfig();
			// The chain is stored statically so stop() can destroy it while it is still playing.
			swapChain = new GoTweenChain();
			swapChain.appendDelay(delay);
			for (int i=0;i<swap.Count;++i) {
				// The pair is copied into a local so each lambda captures its own value; indexing
				// swap[i] inside the lambdas would read i after the loop ends, when it equals
				// swap.Count.
				var swap_ = swap[i];
				// Each tween has target 0 and exists only to carry a callback that sends a pointer
				// event with null event data, so both handlers must accept a null BaseEventData.
				swapChain.append(new GoTween(0, popAndDrop, tweenConfig,
						__ => onPointerDown(null, tiles[swap_.first]))
					)
					.append(new GoTween(0, pickTime, tweenConfig,
						__ => onPointerUp(null, tiles[swap_.first])))
					.append(new GoTween(0, betweenTime, tweenConfig,
						__ => onPointerDown(null, tiles[swap_.second])))
					.append(new GoTween(0, popAndDrop, tweenConfig,
						__ => onPointerUp(null, tiles[swap_.second])))
					.appendDelay(betweenTime);
			}
			swapChain.play();
			swapChain.autoRemoveOnComplete = true;

			// Every tile stays shadowed during the demo, and the first value is -1 because no tile
			// is singled out.
			showOnly(showTiles, new int[0]);
			return new Util.Tuple<int, int>(-1, 0);
		}


		/** Show tutorial popup. **/
		public static void popupSwap(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"You collect produce from the plate by swapping their positions.";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorSwapTapFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// Under index = row*3 + col, index 7 is row 2, column 1, which is the pair returned;
			// every single-tile step below pairs its index and return value the same way.
			showOnly(showTiles, new int[]{7});
			hintTo(hintbox, "tap here", showTiles[7].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// With one tile, the hand fades in, moves once at 1 s and starts fading out at 2 s.
			handTo(hand, new GameObject[]{showTiles[7]});
			return new Util.Tuple<int, int>(2, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorSwapTapSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// Index 4 is the centre tile, so this step returns (1, 1).
			showOnly(showTiles, new int[]{4});
			handTo(hand, new GameObject[]{showTiles[4]});
			hintTo(hintbox, "tap to swap", showTiles[4].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(1, 1);
		}




		/** Show tutorial popup. **/
		public static void popupHorzVert(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"You can move plates only left-right or up-down.";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorVerticalFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{4});
			hintTo(hintbox, "tap this plate", showTiles[4].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// The hand shows both taps, tile 4 and then tile 7, while only tile 4 is unshadowed.
			// The next step unshadows tile 7 but starts no new hand animation, so this flow keeps
			// running.
			handTo(hand, new GameObject[]{showTiles[4], showTiles[7]});
			return new Util.Tuple<int, int>(1, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorVerticalSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// No handTo call here: the flow from the previous step already moves on to this tile.
			showOnly(showTiles, new int[]{7});
			hintTo(hintbox, "swap vertically", showTiles[7].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(2, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorHorizontalFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{7});
			hintTo(hintbox, "tap it again", showTiles[7].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// Tile 7 is tapped again, now towards tile 8 in the same row.
			handTo(hand, new GameObject[]{showTiles[7], showTiles[8]});
			return new Util.Tuple<int, int>(2, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorHorizontalSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{8});
			hintTo(hintbox, "swap horizontally", showTiles[8].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(2, 2);
		}



		/** Show tutorial popup. **/
		public static void popupJump(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"You can move plates over any number of other plates.";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorJumpVertFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{7});
			hintTo(hintbox, "tap this plate", showTiles[7].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// Tile 7 at (2, 1) to tile 1 at (0, 1) spans two rows and passes over tile 4 at (1,
			// 1).
			handTo(hand, new GameObject[]{showTiles[7], showTiles[1]});
			return new Util.Tuple<int, int>(2, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorJumpVertSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{1});
			hintTo(hintbox, "tap here to jump", showTiles[1].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(0, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorJumpHorzFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{3});
			hintTo(hintbox, "tap here", showTiles[3].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// Tile 3 at (1, 0) to tile 5 at (1, 2) crosses the middle row over tile 4.
			handTo(hand, new GameObject[]{showTiles[3], showTiles[5]});
			return new Util.Tuple<int, int>(1, 0);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorJumpHorzSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{5});
			hintTo(hintbox, "let's jump again", showTiles[5].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(1, 2);
		}



		/** Show tutorial popup. **/
		public static void popupMoves(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"You need to collect every produce from a plate.";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorAllMovesMid(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{4});
			hintTo(hintbox, "collect twice", showTiles[4].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// The hand goes from the centre tile 4 to tile 3 on its left.
			handTo(hand, new GameObject[]{showTiles[4], showTiles[3]});
			return new Util.Tuple<int, int>(1, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorAllMovesLeft(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{3});
			hintTo(hintbox, "first move", showTiles[3].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(1, 0);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorAllMovesAgain(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{3});
			hintTo(hintbox, "one produce left", showTiles[3].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// The hand path is tile 3 then tile 5, the same pair used in the jump group.
			handTo(hand, new GameObject[]{showTiles[3], showTiles[5]});
			return new Util.Tuple<int, int>(1, 0);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorAllMovesRight(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{5});
			hintTo(hintbox, "second move", showTiles[5].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(1, 2);
		}


		/** Show tutorial popup. **/
		public static void popupUndo(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"Plates moved incorrectly will turn gray.";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}


		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorUndoWrongFirst(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{7});
			hintTo(hintbox, "tap this plate", showTiles[7].GetComponent<RectTransform>(), -0.8f, -0.3f);
			// Tile 7 to tile 4 is the vertical move that the next step's hint labels wrong.
			handTo(hand, new GameObject[]{showTiles[7], showTiles[4]});
			return new Util.Tuple<int, int>(2, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorUndoWrongSecond(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			showOnly(showTiles, new int[]{4});
			hintTo(hintbox, "make a wrong move", showTiles[4].GetComponent<RectTransform>(), -0.8f, -0.3f);
			return new Util.Tuple<int, int>(1, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorUndoHint(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// No tile is unshadowed. The hint moves to undoHint and is anchored to the first Image
			// found on undoButton or its children. It slides from -1 to -0.25 of that image's
			// height.
			showOnly(showTiles, new int[]{});
			hintbox.SetActive(false);
			showHint.SetActive(false);
			hintTo(undoHint, "undo last move",
				undoButton.GetComponentInChildren<UnityEngine.UI.Image>().GetComponent<RectTransform>(),
				-1f, -0.25f);
			return new Util.Tuple<int, int>(-1, 1);
		}

		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorShowHint(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// All nine tiles are unshadowed again. The positive offsets place this hint above
			// showButton's own RectTransform, which is found first because the search starts at
			// the object itself, sliding from 1 to 0.3 of its height.
			showOnly(showTiles, new int[]{0, 1, 2, 3, 4, 5, 6, 7, 8});
			hintbox.SetActive(false);
			undoHint.SetActive(false);
			hintTo(showHint, "hold to show order",
				showButton.GetComponentInChildren<RectTransform>(),
				1f, 0.3f);
			return new Util.Tuple<int, int>(-1, 2);
		}


		/** Show tutorial popup. **/
		public static void popupSolve(
				GameObject popup,
				Animator popupAnimator,
				Texture illustration) {
			// Unlike the other popups, this one also fires the ShowDelayed trigger before raising
			// Show.
			popupAnimator.SetTrigger("ShowDelayed");
			popupAnimator.SetBool("Show", true);
			popup.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				"That's the end of the tutorial.\nGo ahead and solve the level...";
			popup.transform.Find("Image/IllustrationImage")
				.GetComponent<UnityEngine.UI.RawImage>().texture = illustration;
		}



		/** Tutorial step. **/
		public static Util.Tuple<int, int> tutorEnd(
				GameObject hintbox,
				GameObject infobox,
				GameObject hand,
				GameObject[] showTiles,
				GameObject undoHint,
				GameObject showHint,
				GameObject undoButton,
				GameObject showButton) {
			// This step hides every helper object and unshadows all nine tiles; (-1, -1) is the
			// only pair here with -1 in both places.
			hand.SetActive(false);
			hintbox.SetActive(false);
			undoHint.SetActive(false);
			showHint.SetActive(false);
			showOnly(showTiles, new int[]{0, 1, 2, 3, 4, 5, 6, 7, 8});
			return new Util.Tuple<int, int>(-1, -1);
		}


		/** Stop all actions. **/
		public static void stop() {
			// Both tracked animations are destroyed when present, and then so is the scene object
			// named GoKit. The static fields keep their references afterwards.
			if (swapChain != null) { swapChain.destroy(); }
			if (handFlow != null) { handFlow.destroy(); }
			UnityEngine.Object.Destroy(GameObject.Find("GoKit"));
		}


		/** List of tutorial steps. List manually so IL2CPP doesn't strip the code. **/
		public static readonly TutorialStep[] TUTOR_STEPS = new TutorialStep[] {
			/* 0 */ tutorSwapTapFirst,
					tutorSwapTapSecond,
					tutorGrats,
			/* 3 */ tutorVerticalFirst,
					tutorVerticalSecond,
					tutorHorizontalFirst,
					tutorHorizontalSecond,
					tutorGrats,
			/* 8 */ tutorJumpVertFirst,
					tutorJumpVertSecond,
					tutorJumpHorzFirst,
					tutorJumpHorzSecond,
					tutorGrats,
			/* 13 */ tutorAllMovesMid,
					tutorAllMovesLeft,
					tutorAllMovesAgain,
					tutorAllMovesRight,
					tutorGrats,
			/* 18 */ tutorUndoWrongFirst,
					tutorUndoWrongSecond,
					tutorUndoHint,
					tutorShowHint,
					tutorGrats,
			/* 23 */ tutorEnd,
		};


		/** List of tutorial popups. List manually so IL2CPP doesn't strip the code. **/
		public static readonly TutorialPopup[] TUTORIAL_POPUPS = new TutorialPopup[] {
			popupIntro,
			popupSwap,
			popupHorzVert,
			popupJump,
			popupMoves,
			popupUndo,
			popupSolve,
		};
	}
}
