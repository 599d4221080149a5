/// <summary>
/// The screen layout a scene is built for; HighScore spaces its rows by it.
/// </summary>
public enum ManHinh {
	x800x480
}
