// Stand-in for the MasterAudio plug-in (namespace DarkTonic.MasterAudio): a small working
// replacement written from this project's calls. It keeps the volumes, the mute, the sound last asked
// for and the playlists with the song playing; no sound is made, as there is no device. The scene
// holds one MasterAudio object with its playlists and one PlaylistController object.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio {
	public class MasterAudio : MonoBehaviour {
		public class MusicSetting {
			public AudioClip clip;
		}

		public class Playlist {
			public string playlistName;
			public List<MusicSetting> MusicSettings = new List<MusicSetting>();
		}

		public List<Playlist> musicPlaylists = new List<Playlist>();
		public float masterVolume = 1f;
		public float playlistVolume = 1f;
		public bool mutedEverything;
		public string lastSoundPlayed;

		static MasterAudio current { get { return FindObjectsOfType<MasterAudio>()[0]; } }

		public static float MasterVolumeLevel {
			get { return current.masterVolume; }
			set { current.masterVolume = value; }
		}

		public static float PlaylistMasterVolume {
			get { return current.playlistVolume; }
			set { current.playlistVolume = value; }
		}

		public static void MuteEverything() {
			current.mutedEverything = true;
		}

		public static void PlaySound(string soundGroupName) {
			current.lastSoundPlayed = soundGroupName;
		}

		public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true) {
			var playlist = current.musicPlaylists.FirstOrDefault(p => p.playlistName == playlistName);
			if (playlist == null && logErrorIfNotFound) {
				Debug.LogError("No playlist named " + playlistName);
			}
			return playlist;
		}

		public static void AddSongToPlaylist(string playlistName, AudioClip song, bool loopSong = false,
				float songPitch = 1f, float songVolume = 1f) {
			GrabPlaylist(playlistName).MusicSettings.Add(new MusicSetting { clip = song });
		}

		public static PlaylistController OnlyPlaylistController {
			get { return FindObjectsOfType<PlaylistController>()[0]; }
		}

		/** The controller plays the playlist from its first song. **/
		public static void StartPlaylist(string playlistName) {
			var controller = OnlyPlaylistController;
			controller.playlist = GrabPlaylist(playlistName);
			controller.nextSong = 0;
			controller.PlayNextSong();
		}

		public static void PausePlaylist() {
			OnlyPlaylistController.isPaused = true;
		}
	}

	public class PlaylistController : MonoBehaviour {
		public delegate void SongChangedEventHandler(string newSongName);
		public event SongChangedEventHandler SongChanged;

		public MasterAudio.Playlist playlist;
		public int nextSong;
		public bool isPaused = true;
		public string currentSongName;

		public static PlaylistController InstanceByName(string playlistControllerName) {
			return FindObjectsOfType<PlaylistController>().FirstOrDefault(c => c.name == playlistControllerName);
		}

		/** Moves the song to play next one on, without playing it. **/
		public void AdvanceSongCounter() {
			nextSong++;
		}

		/** Plays the song the counter points at, then moves the counter on. **/
		public void PlayNextSong() {
			var songs = playlist.MusicSettings;
			if (songs.Count > 0) {
				var clip = songs[nextSong % songs.Count].clip;
				nextSong++;
				isPaused = false;
				currentSongName = clip ? clip.name : null;
				if (SongChanged != null) {
					SongChanged(currentSongName);
				}
			}
		}
	}
}
