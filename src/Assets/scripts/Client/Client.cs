using System.Collections.Generic;

// The game's settings.
public static class Client
{
	/// <summary>
	/// Returned by GetVersionApp.
	/// </summary>
	public const string version = "1.0.0";

	public static bool debug = false;
	public static bool hasPro = false;
	public static bool firstRun = false;
	public static bool GlobalActiveAnim = true;
	public static int BuyableCars = 0;

	// world -> level -> prize car id (prize cars of Resources/Shop/shopCP)
	public static Dictionary<int, Dictionary<int, int>> unlockCarsLevel = new Dictionary<int, Dictionary<int, int>>
	{
		{ 1, new Dictionary<int, int> { { 3, 101 }, { 10, 102 } } },
		{ 2, new Dictionary<int, int> { { 5, 103 } } },
		{ 3, new Dictionary<int, int> { { 5, 104 } } },
	};

	// per world (10: the multiplayer tracks): credits for a lost race, for a won race, then for the 1st, 2nd and 3rd star
	public static Dictionary<int, int[]> StarsCredits = new Dictionary<int, int[]>
	{
		{ 1, new int[] { 20, 100, 50, 75, 100 } },
		{ 2, new int[] { 30, 150, 75, 100, 150 } },
		{ 3, new int[] { 40, 200, 100, 150, 200 } },
		{ 10, new int[] { 20, 100, 50, 75, 100 } },
	};

	public static string GetVersionApp()
	{
		return version;
	}
}
