using System;
using System.Linq;

using UnityEngine;

namespace MELRONIX.Colors {
	public static class Util {
		/** A pair whose members can change. It is saved with the player data, so its constructor
		 * takes both members by their names. **/
		public class Tuple<T1, T2> {
			public T1 first;
			public T2 second;

			public Tuple(T1 first, T2 second) {
				this.first = first;
				this.second = second;
			}
		}

		/** Prints the message only when its log switch is on. **/
		public static void log(string message, bool enabled) {
			if (enabled) {
				Debug.Log(message);
			}
		}

		public static Level getLevelData(Level[] levels, string id) {
			return levels.FirstOrDefault(level => level.id == id);
		}

		/** The id of the level after the given one, or null after the last. **/
		public static string getLevelNext(Level[] levels, string id) {
			int idx = Array.FindIndex(levels, level => level.id == id);
			return idx >= 0 && idx + 1 < levels.Length ? levels[idx + 1].id : null;
		}

		/** The id of the level before the given one, or null before the first. **/
		public static string getLevelPrev(Level[] levels, string id) {
			int idx = Array.FindIndex(levels, level => level.id == id);
			return idx > 0 ? levels[idx - 1].id : null;
		}

		/** The anchors (min, max) of a cell of the board. Rows count from the bottom; positions in
		 * between cells are accepted, as a swap passes through them. **/
		public static Tuple<Vector2, Vector2> rowcolToAnchor(float row, float col, int grid) {
			return new Tuple<Vector2, Vector2>(
				new Vector2(col / grid, row / grid),
				new Vector2((col + 1) / grid, (row + 1) / grid));
		}

		public static Color setAlpha(Color color, float alpha) {
			color.a = alpha;
			return color;
		}
	}
}
