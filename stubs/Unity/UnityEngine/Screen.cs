// Stand-in for UnityEngine.Screen, ScreenOrientation and SystemInfo (Unity engine): a 1280x720 landscape screen; the device id comes from GAME_DEVICE_ID or the data folder.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum ScreenOrientation { LandscapeLeft = 3, LandscapeRight = 4 }

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
				if (!string.IsNullOrEmpty(id))
					return id;
				byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}
}
