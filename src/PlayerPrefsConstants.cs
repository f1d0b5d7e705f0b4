// The PlayerPrefs keys of the game. A shop item's key is its own stringName (ShopElementsInit).
public static class PlayerPrefsConstants
{
    public const string USERNAME = "Username";
    public const string SELECTED_BALL = "SelectedBall";
    public const string SELECTED_TRAIL = "SelectedTrail";
    public const string CAMERA_SENSITIVITY = "CameraSensitivity";
    public const string SOUNDS_MUTED = "SoundsMuted";
    public const string FRUITS = "Fruits";
    public const string DAILY_REWARD_DAY = "DailyRewardDay";

    // The best stars of a hole: PlayerNetworkManager writes them, HoleElementInit reads them.
    public static string HoleStars(int map, int hole)
    {
        return "Level" + map + "_Hole" + hole;
    }
}
