/*
 * Defines the board, theme and level records, plus the player's saved progress and settings, which
 * are written to and read from a file as BSON through Newtonsoft's JsonSerializer. Theme groups
 * Levels, and each Level holds its target colours and TileBase positions. Tile extends TileBase
 * with a destination row and the Unity button shown for it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System;
using System.Collections.Generic;

using UnityEngine;

namespace MELRONIX.Colors {
	public class TileBase {
		public int row;
		public int col;
		public int steps;

		public TileBase(int row, int col, int steps) {
			this.row = row;
			this.col = col;
			this.steps = steps;
		}
	}

	public class Tile : TileBase {
		public int destRow;
		public GameObject button;

		public Tile(int row, int col, int steps, int destRow, GameObject button)
			: base(row, col, steps) {
			this.destRow = destRow;
			this.button = button;
		}
	}


	public class Theme {
		public string id = "00000000-0000-0000-0000-000000000000";
		public string name = "unnamed";
		public string[] songs;
		public Color32[] colors; // final colors of the tiles
		public Level[] levels;
	};

	public class Level {
		public string id = "00000000-0000-0000-0000-000000000000";
		public Color32[] colors; // final colors of the tiles
		public TileBase[] tiles;

		/// <summary>
		/// Derived from the number of colours and marked JsonIgnore, so it is never written out and
		/// always follows colors; a level with 4 colours reports 4.
		/// </summary>
		[JsonIgnore] public int grid { get { return colors.Length; } }
	}

	public class PlayerData {
		public bool noads = false;
		public bool levelpack1 = false;

		/// <summary>
		/// Serialized public fields such as the version and the counters below are overwritten on
		/// load only when present in the file; fields absent from an older file keep these initial
		/// values, for example 20 undos.
		/// </summary>
		public int versionMajor = 2;
		public int versionMinor = 0;

		// themeId
		public string currThemeUuid = null;
		// themeId => { levelId }
		public Dictionary<string, string> currLevelUuids = new Dictionary<string, string>();

		public float soundVolume = 1f;
		public float musicVolume = 1f;

		// levelId => { stars, ... }
		public Dictionary<string, LevelInfo> levelInfos = new Dictionary<string, LevelInfo>();

		// levelId => { direction, ... }
		public Dictionary<string, IEnumerable<Util.Tuple<int, int>>> levelSolutions = new Dictionary<string, IEnumerable<Util.Tuple<int, int>>>();

		public int tutorialCurrStep = -1;
		public int tutorialCurrPopup = 0;
		public int undos = 20;
		public int hintUndoShown = 0;

		public bool rated = false;
		public bool liked = false;
		public bool clickedRate = false;

		public static void savePlayerData(PlayerData data, string filepath) {
			// File.Create replaces any existing file, so each save writes the whole object again
			// rather than merging with the old contents.
			using (var fs = System.IO.File.Create(filepath)) {
				using (var bsonWriter = new BsonWriter(fs)) {
					var serializer = new JsonSerializer();
					serializer.Serialize(bsonWriter, data);
				}
			}
		}

		public static PlayerData loadPlayerData(string filepath) {
			// A missing file yields null rather than a default PlayerData, so callers must check
			// for null before use.
			if (System.IO.File.Exists(filepath)) {
				using (var fs = System.IO.File.Open(filepath, System.IO.FileMode.Open)) {
					using (var bsonReader = new BsonReader(fs)) {
						var serializer = new JsonSerializer();
						return serializer.Deserialize<PlayerData>(bsonReader);
					}
				}
			}

			return null;
		}
	}
}
