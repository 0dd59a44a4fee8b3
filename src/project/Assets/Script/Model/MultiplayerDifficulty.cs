//The difficulty of a random direct game, sent to directgame/new as it is
public enum MultiplayerDifficulty
{
    /// <summary>
    /// Starts at 1, so the default value 0 is none of these.
    /// </summary>
    Easy = 1,
    Medium = 2,
    Hard = 3
}
