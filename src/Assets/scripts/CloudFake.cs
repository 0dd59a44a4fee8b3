/*
 * Emulates the cloud backend on the local disk: files live in a Cloud folder under
 * Application.persistentDataPath, a file's id is the MD5 of its full path, and its URL is the path
 * itself. getFiles and uploadFile call getDir first while the folder is unchecked. getFilesList
 * pairs each thumbnail file with its texture file to register CloudCar entries. Uploads, downloads
 * and deletes hand their work to Utils.CallDelayCoroutine instead of running it inside the call.
 * Login and user info are simulated with fixed values.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class CloudFake : Cloud {
	
	#region "Private or protected vars that should be accessed through properties"

	/// <summary>
	/// Static, so it is shared by every instance and reassigned by each constructor.
	/// </summary>
	public static string cloudPath;
	/// <summary>
	/// Set only by getDir; until then file operations create the folder first.
	/// </summary>
	protected bool dirExists;

	#endregion
	
	#region "Constructors, delegates, etc... 
	
	public CloudFake()
	{
		cloudPath = Application.persistentDataPath + Utils.separator + "Cloud";		
	}

	#endregion

	#region "Public functions"

	public override void logout()
	{
		StopConsuming();
		clearOnlineCars(-1);
		User.setLoginId(null);
		User.setPlatformLogin(false);
	}

	/// <summary>
	/// When the platform flag is off and forceLogin is set, a modal asks, and the answer is stored
	/// as the platform-login flag and reported. Otherwise the user is marked logged in and true is
	/// reported, but only when a callback was given.
	/// </summary>
	public override void checkLogin(Action<bool> callback, bool forceLogin = true, bool useCache = true)
	{
		WaitPanel.Instance.Text = "checkLogin";

		if (!User.isPlatformLogged() && forceLogin)
		{
			ModalPanel.Instance.onClickOk += () => {
				User.setPlatformLogin(true);
				if (callback != null)
				{
					callback(true);
				}
			};
			ModalPanel.Instance.onClickCancel += () => {
				User.setPlatformLogin(false);
				if (callback != null)
				{
					callback(false);
				}
			};
			ModalPanel.Instance.ShowModal("Do you want to do a platform login?", "!");
		}
		else if(callback != null)
		{
			User.setPlatformLogin(true);
			callback(true);
		}
	}

	/// <summary>
	/// Fills User with fixed test values; errorCallback is never called.
	/// </summary>
	public override void getUserInfo(Action callback, Action errorCallback = null)
	{
		WaitPanel.Instance.Text = "getUserInfo";

		User.setPlatformLogin(true);
		User.setLoginId("0123456789abcdef");
		User.setLoginType(MUserAccount.AccountType.LIVE);
		User.setEmail("player@mail.example");

		if (callback != null)
		{
			callback();
		}
	}

	public override void getUserImage(Action<Texture2D> callback, Action errorCallback = null)
	{
		WaitPanel.Instance.Text = "getUserImage";
        if (callback != null)
        {
			callback(new Texture2D(0,0));
        }
	}

	public override void getDir(Action callback, Action errorCallback = null)
	{
		WaitPanel.Instance.Text = "get directory";
		if(!Directory.Exists(cloudPath))
		{
			Directory.CreateDirectory(cloudPath);
		}
		dirExists = true;

		if(callback != null)
		{
			callback();
		}
	}

	public override void getFiles(Action callback, Action errorCallback = null)
	{
		if(!dirExists)
		{
			getDir(()=>{
				getFilesList(callback, errorCallback);
			}, errorCallback);
		}
		else
		{
			getFilesList(callback, errorCallback);
		}
	}

	private void getFilesList(Action callback, Action errorCallback = null)
	{
		WaitPanel.Instance.Text = "get files";
		Dictionary<string, KeyValuePair<string, string>> cars =
			new Dictionary<string, KeyValuePair<string, string>>();

		// Maps each PNG's file name to (MD5 of its path, full path), the same id and URL that
		// createFile returns and that downloadFile later reads back as a path.
		String[] fileList = Directory.GetFiles(cloudPath, "*.png");
		foreach(string file in fileList)
		{
			cars.Add(Path.GetFileName(file), new KeyValuePair<string, string>(Utils.md5(file), file));
		}

        foreach (KeyValuePair<string, KeyValuePair<string, string>> t in cars)
        {
            // The first '_' segment must parse as an int (int.Parse throws otherwise), and the
            // second is the car's file name. A thumbnail named 3_red plus thumbSuffix yields car 3
            // with file name "red", added only if 3_red plus textureSuffix also exists.
            if (t.Key.Contains(thumbSuffix))
			{
				string imagefilename = t.Key.Replace(thumbSuffix, string.Empty);
				string[] sip = imagefilename.Split('_');
				int num = int.Parse(sip[0]);
				string filename = sip[1];

				if(cars.ContainsKey(imagefilename + textureSuffix))
				{                
					KeyValuePair<string, string> pair2 = cars[imagefilename + textureSuffix];
                    addCar(new CloudCar(num, filename, t.Value.Key, t.Value.Value, pair2.Key, pair2.Value), false, false, null, null, null);
				}
			}
		}
        
		if(callback != null)
		{
			callback();
		}
	}

	public override void uploadFile(string filename, byte[] file, Action<string, string> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
		if(!dirExists)
		{
			getDir(()=>{
				createFile(filename, file, callback, onProgress, errorCallback);
			}, errorCallback);
		}
		else
		{
			createFile(filename, file, callback, onProgress, errorCallback);
		}
	}

	/// <summary>
	/// Writes the bytes under cloudPath, then reports the MD5 of the path as id and the path as
	/// URL.
	/// </summary>
	private void createFile(string filename, byte[] file, Action<string, string> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
		D.L ("CloudFake: uploadFile");
		Utils.CallDelayCoroutine (()=>{
			string path = cloudPath + Utils.separator + filename;
			Utils.WriteAllBytes(path, file);
            if(callback != null)
			{
				callback(Utils.md5(path), path);
			}
		}, 1); 
	}

	/// <summary>
	/// Deletes cloudPath plus filename; a missing file is reported through errorCallback.
	/// </summary>
	public override void deleteFile(string fileid, string filename, Action callback, Action errorCallback = null)
	{
		D.L ("CloudFake: deleteFile");
		Utils.CallDelayCoroutine (() => {
			string path = cloudPath + Utils.separator + filename;
			if(File.Exists(path))
			{
				File.Delete(path);
				if(callback != null)
				{
					callback();
				}
			}
			else
			{
				if(errorCallback != null)
				{
					errorCallback();
				}
			}
		}, 1); 
	}

	/// <summary>
	/// filename is the URL a CloudCar passes, that is, the full path produced by createFile or
	/// getFilesList.
	/// </summary>
	public override void downloadFile(string fileid, string filename, Action<byte[]> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
		D.L ("CloudFake: downloadFile");
		Utils.CallDelayCoroutine (() => {
            if (File.Exists(filename) && callback != null)
            {
				callback(Utils.ReadAllBytes(filename));
			}
			else if (errorCallback != null)
			{
				errorCallback();
			}
		}, 1); 
	}

	#endregion
}
