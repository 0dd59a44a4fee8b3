// Stand-in for UnityEngine.Screen, ScreenOrientation and SystemInfo (Unity engine): a 1280x720 landscape screen; the device id comes from GAME_DEVICE_ID or the data folder.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 96f; } }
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
