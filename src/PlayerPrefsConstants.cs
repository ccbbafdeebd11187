/// <summary>
/// String keys for saved values such as fruits, selected ball and trail, mute flags, camera
/// sensitivity, reward streak timing, best strokes and controls. Changing a value means data stored
/// under the old key is no longer found.
/// </summary>
public class PlayerPrefsConstants
{
	public static string FRUITS = "fruits";
	public static string SELECTED_BALL = "selectedBall";
	public static string SELECTED_TRAIL = "selectedTrail";

	public static string SOUNDS_MUTED = "soundsMuted";
	public static string MUSIC_MUTED = "MusicMuted";
	public static string CAMERA_SENSITIVITY = "CameraSensitivity";
	
	public static string LAST_DAY = "lastDay";	
	public static string REWARD_DAYS_STREAK = "rewardDaysStreak";
	public static string LAST_VIDEO_REWARD_TIME = "lastVideoReward";

	public static string BEST_STROKES_LEVEL = "bestStrokesLevel";
	public static string BEST_STROKES_LEVEL1 = "bestStrokesLevel1";

	public static string SELECTED_CONTROLS = "selectedControls";

	public static string USERNAME = "username";

}
