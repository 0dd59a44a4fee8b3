/*
 * Backs the cloud with Google Drive through PlayGamesPlatform.Instance. Authenticate and getDir
 * each merge concurrent requests into one platform call and queue the waiting callbacks, and
 * getDir caches the app folder's Drive id in appFolder. getFiles and uploadFile need that id, so
 * they call getDir first while it is empty; getFilesList then turns Drive metadata into paired
 * CloudCar entries and removes files marked with a .del extension. The constructor authenticates
 * silently, asks Drive to sync, and on success refreshes the car list. logout clears appFolder so
 * the next operation looks the folder up again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using UnityEngine;

public class CloudGoogle : Cloud {
	
	#region "Private or protected vars that should be accessed through properties"

	/// <summary>
	/// Metadata keys read from Drive results, the file id and its download link; replaceUrl is
	/// stripped from links before they reach CloudCar.
	/// </summary>
	private const string fieldId = "driveId";
	private const string fieldUrl = "webContentLink";
	private const string replaceUrl = "&export=download";

	/// <summary>
	/// True while one platform authentication is pending; later Authenticate calls only enqueue
	/// into AuthenticatingQueue.
	/// </summary>
	private bool isAuthenticating;
	private Queue<Action<bool>> AuthenticatingQueue;

	private string appFolder = string.Empty;
	/// <summary>
	/// Same merging for the folder lookup: success and error callbacks are queued side by side, and
	/// whichever outcome arrives drains its own queue and discards the other.
	/// </summary>
	private bool gettingAppFolder;
	private Queue<Action> appFolderQueue;
	private Queue<Action> appFolderErrorQueue;

	private PlayGamesPlatform gPlay
	{
		get
		{
			return PlayGamesPlatform.Instance;
		}
	}

	#endregion
	
	#region "Constructors, delegates, etc... 

	public CloudGoogle()
	{
		// The Drive sync request runs whatever status the silent authentication returns.
		Authenticate((status) => {
			requestDriveSync(()=>{
				D.L("Google Drive Sync done!");
                refreshCars(true, -1, null, null, null);
            }, ()=>{
				D.L("Google Drive Sync failed.");				
			});
		}, true);
	}

	#endregion

	#region "Auth"

	/// <summary>
	/// Queues callback first, so even the request that starts authentication is answered by
	/// draining the queue. If already authenticated, the queue drains at once with true. Otherwise
	/// one gPlay.Authenticate call runs with the given silent flag, and its status goes to every
	/// queued callback, including those added while it was pending.
	/// </summary>
	private void Authenticate(Action<bool> callback, bool silent = false)
	{
		if(AuthenticatingQueue == null)
		{
			AuthenticatingQueue = new Queue<Action<bool>>();
        }

        AuthenticatingQueue.Enqueue(callback);

        if (!isAuthenticating)
		{
			isAuthenticating = true;

			bool isAuthed = gPlay.IsAuthenticated();
			if(isAuthed)
			{
				// Cleared before draining so a callback may start a new authentication.
				isAuthenticating = false;
				while (AuthenticatingQueue.Count > 0)
				{
					Action<bool> cbo = AuthenticatingQueue.Dequeue();
					if (cbo != null)
					{
						cbo(isAuthed);
					}
				}
			}
			else
			{
				gPlay.Authenticate((status) => {
					isAuthenticating = false;
					while (AuthenticatingQueue.Count > 0)
					{
						Action<bool> cbo = AuthenticatingQueue.Dequeue();
						if (cbo != null)
						{
							cbo(status);
						}
					}
				}, silent);
			}
		}
    }

	#endregion
	
	#region "Public functions"

	public override void logout()
	{
		gPlay.SignOut();
		appFolder = string.Empty;
		StopConsuming();
		clearOnlineCars(-1);
		User.setLoginId(null);
		User.setPlatformLogin(false);
	}

	/// <summary>
	/// Mirrors the platform state into User and reports it. When not authenticated and forceLogin
	/// is set, User.Login decides the result; otherwise false is reported.
	/// </summary>
	public override void checkLogin(Action<bool> callback, bool forceLogin = true, bool useCache = true)
	{
		D.E("checkLogin");
		bool loginChecked = gPlay.IsAuthenticated();
		D.E("loginChecked " + loginChecked + " forcedLogin? " + forceLogin);
		User.setPlatformLogin(loginChecked);
		if(loginChecked)
		{
			User.setPlatformLogin(loginChecked);
			if(callback != null)
			{
				callback(loginChecked);
			}
		}
		else if(forceLogin)
		{			
			User.Login(()=>{
				if(callback != null)
				{
					callback(true);
				}
			}, ()=>{
				if(callback != null)
				{
					callback(false);
				}
			});
		}
		else if(callback != null)
		{
			callback(false);
		}
	}

	public override void getUserInfo(Action callback, Action errorCallback = null)
	{
		Authenticate((success) => {
			if(success)
			{
				User.setPlatformLogin(true);
				User.setLoginId(gPlay.GetUserId());
				User.setLoginType(MUserAccount.AccountType.GPLUS);
				User.setEmail(gPlay.GetUserEmail());
	
				if (callback != null)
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
		});
	}

	public override void getUserImage(Action<Texture2D> callback, Action errorCallback = null)
	{
	}

	/// <summary>
	/// Both callbacks are queued before the check, so every caller is answered by whichever queue
	/// drains. Only a result with a non-empty driveId counts as success, and that id becomes
	/// appFolder.
	/// </summary>
	public override void getDir(Action callback, Action errorCallback = null)
	{
		if(appFolderQueue == null)
		{
			appFolderQueue = new Queue<Action>();
        }

        appFolderQueue.Enqueue(callback);

		if(appFolderErrorQueue == null)
		{
			appFolderErrorQueue = new Queue<Action>();
        }

        appFolderErrorQueue.Enqueue(errorCallback);
        
        if (!gettingAppFolder)
		{
			gettingAppFolder = true;
			gPlay.getDir(folderName,(folder)=>{
				gettingAppFolder = false;

				if(folder != null && folder.ContainsKey(fieldId) && !string.IsNullOrEmpty(folder[fieldId]))
				{
                    appFolder = folder[fieldId];

                    appFolderErrorQueue.Clear();
                    
                    while (appFolderQueue.Count > 0)
					{
						Action cbo = appFolderQueue.Dequeue();
						if (cbo != null)
						{
							cbo();
						}
					}
				}
				else
				{                   
                    appFolderQueue.Clear();

                    while (appFolderErrorQueue.Count > 0)
					{
						Action cbo = appFolderErrorQueue.Dequeue();
						if (cbo != null)
						{
							cbo();
						}
					}
				}
			}, ()=>{
				// A platform failure is handled like a result without an id.
				gettingAppFolder = false;
				appFolderQueue.Clear();
				while (appFolderErrorQueue.Count > 0)
				{
					Action cbo = appFolderErrorQueue.Dequeue();
					if (cbo != null) cbo();
				}
			});
		}
	}

	/// <summary>
	/// fireOnGetCloudFiles runs only after a successful listing, just before the caller's callback.
	/// </summary>
	public override void getFiles(Action callback, Action errorCallback = null)
	{
        Action internalCallback = () =>
        {
            fireOnGetCloudFiles();
            if (callback != null)
			{
				callback();
			}
		};
		
		if(string.IsNullOrEmpty(appFolder))
		{
			getDir(()=>{
				getFilesList(internalCallback, errorCallback);
			}, errorCallback);
		}
		else
		{
			getFilesList(internalCallback, errorCallback);
		}
	}

	/// <summary>
	/// Files with the .del extension are deleted for real instead of listed, and for other titles
	/// the first entry wins on duplicates. A thumbnail entry becomes a car only when the matching
	/// texture entry exists. Null ids or links become empty strings, and replaceUrl is removed from
	/// the links.
	/// </summary>
	private void getFilesList(Action callback, Action errorCallback = null)
	{
		if(string.IsNullOrEmpty(appFolder))
		{
			if(errorCallback != null)
			{
				errorCallback();
			}
		}
		else
		{
			gPlay.getFiles(appFolder, "image/png", (data) => {
				Dictionary<string, Dictionary<string, string>> cars =
					new Dictionary<string, Dictionary<string, string>>();

				foreach(Dictionary<string, string> element in data)
				{
					string t = element["title"];
					if(Path.GetExtension(t).Equals(".del"))
					{
						D.L("File cancellato (rinominazione)! " + t);
						realDeleteFile(element[fieldId], ()=>{
							D.L("File cancellato davvero! " + t);
						}, ()=> {
							D.L("File ancora non cancellato davvero! " + t);
						});
					}
					else if(!cars.ContainsKey(t))
					{
						cars.Add(t, element);
					}
				}

				foreach(KeyValuePair<string, Dictionary<string, string>> k in cars)
				{
					if(k.Key.Contains(thumbSuffix))
					{
						string imagefilename = k.Key.Replace(thumbSuffix, string.Empty);
						string[] sip = imagefilename.Split('_');
						// The first '_' segment must parse as an int, or int.Parse throws.
						int num = int.Parse(sip[0]);
						string filename = sip[1];

						if(cars.ContainsKey(imagefilename + textureSuffix))
						{                
							Dictionary<string, string> pair2 = cars[imagefilename + textureSuffix];
							if(string.IsNullOrEmpty(k.Value[fieldId]))
							{
								k.Value[fieldId] = string.Empty;
							}
							if(string.IsNullOrEmpty(k.Value[fieldUrl]))
							{
								k.Value[fieldUrl] = string.Empty;
							}
							if(string.IsNullOrEmpty(pair2[fieldId]))
							{
								pair2[fieldId] = string.Empty;
							}
							if(string.IsNullOrEmpty(pair2[fieldUrl]))
							{
								pair2[fieldUrl] = string.Empty;
							}

							addCar(new CloudCar(num, filename, k.Value[fieldId], k.Value[fieldUrl].Replace(replaceUrl, string.Empty), pair2[fieldId], pair2[fieldUrl].Replace(replaceUrl, string.Empty)), false, false, null, null, null);
						}
					}
				}

				if(callback != null)
				{
					callback();
				}
			}, errorCallback);
		}
	}

	/// <summary>
	/// Ensures appFolder exists first; createFile receives the folder id as read at that moment.
	/// </summary>
	public override void uploadFile(string filename, byte[] file, Action<string, string> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
		if(string.IsNullOrEmpty(appFolder))
		{
			getDir(()=>{
				createFile(appFolder, filename, file, callback, onProgress, errorCallback);
			}, errorCallback);
		}
		else
		{
			createFile(appFolder, filename, file, callback, onProgress, errorCallback);
		}
	}

	private void createFile(string appFolder, string filename, byte[] file, Action<string, string> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
		if(string.IsNullOrEmpty(appFolder))
		{
			if(errorCallback != null)
			{
				errorCallback();
			}
		}
		else
		{
			gPlay.uploadFile(appFolder, filename, "image/png", file, (data) => {
	            // Reports the id and the link without replaceUrl, using empty strings when absent;
	            // an empty result or a missing callback calls nothing.
	            if(data.Count > 0 && callback != null)
				{
					if(string.IsNullOrEmpty(data[fieldId]))
					{
						data[fieldId] = string.Empty;
					}
					if(string.IsNullOrEmpty(data[fieldUrl]))
					{
						data[fieldUrl] = string.Empty;
					}
					callback(data[fieldId], data[fieldUrl].Replace(replaceUrl, string.Empty));
				}
			}, onProgress, errorCallback);
		}
	}

	public override void deleteFile(string fileId, string filename, Action callback, Action errorCallback = null)
	{
        // filename is not used; realDeleteFile makes the same platform call.
        gPlay.deleteFile(fileId, true, callback, errorCallback);
	}
	
	private void realDeleteFile(string fileId, Action callback, Action errorCallback = null)
	{
        gPlay.deleteFile(fileId, true, callback, errorCallback);
	}

	public override void downloadFile(string fileid, string filename, Action<byte[]> callback, Action<float> onProgress = null, Action errorCallback = null)
	{
        gPlay.downloadFile(fileid, callback, onProgress, errorCallback);
	}

    #endregion

    #region "Social Plugins"

    public void shareFile(string fileId, string filename, Action callback, Action errorCallback = null)
	{
		gPlay.shareFile(fileId, null, "anyone", "reader", callback, errorCallback);
	}

	public void requestDriveSync(Action callback, Action errorCallback = null)
	{
		gPlay.requestDriveSync(callback, errorCallback);
	}

	public void renameFile(string fileId, string newName, Action<Dictionary<string, string>> callback, Action errorCallback = null)
	{
        gPlay.renameFile(fileId, newName, callback, errorCallback);
	}

	public void getFileMeta(string fileId, Action<Dictionary<string, string>> callback, Action errorCallback = null)
	{
		gPlay.getFileMeta(fileId, callback, errorCallback);
	}

	#endregion
}
