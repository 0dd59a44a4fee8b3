// Test overrides read by RaceManager; off unless a developer sets Active.
public static class DebugRaceManager {
	public static bool Active = false;
	public static int TestLapNum = 1;
	// car prefab id per racer, 0 keeps the player's car
	public static int[] TestCars = new int[] { 0, 0 };
	/// <summary>
	/// Only the first three entries fill the user's power-up slots, ten uses each.
	/// </summary>
	public static IPowerUp.powerUpType[] PowerUps = new IPowerUp.powerUpType[0];
	public static bool FirstCarIsBot = false;
}
