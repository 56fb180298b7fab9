namespace MELRONIX.Colors {
	/** How a level stands; a level with no entry is UNSOLVED. **/
	public enum LevelInfo {
		UNSOLVED = 0,
		SOLVED,
		SKIPPED
	}
}
