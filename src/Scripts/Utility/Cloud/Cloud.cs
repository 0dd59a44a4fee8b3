/*
 * Keeps an in-memory catalogue of cars, built from pairs of thumbnail and texture PNG files in the
 * persistent Cars folder, and drives both uploading unsynced cars and a queue of cars to post. The
 * storage calls (login, listing, upload, download, delete) are abstract, and the Instance
 * singleton creates a CloudGoogle and immediately runs refreshCars(true). Synchronizing runs
 * getFiles, then searchCarsToBeSynched fills a queue that consumeSynchronize drains one car at a
 * time through sync callbacks, and finally schedules consumeSharing. Sharing runs shareCar,
 * consumeSharing, _shareCar, sharingCar, innserSharingCar and shareCallback, which calls
 * consumeSharing again for the next entry. The flags isSynchronizing and isSharingCars keep the
 * two flows from overlapping; whichever finds the other busy retries after 6 seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using IP;
using System.IO;

public abstract class Cloud {
	
	#region properties
	public const string folderName = "OverVolt";
	public const string userFileDataName = "data";
	public const string thumbSuffix = "_thumb.png";
	#endregion
	
	public const string prefix = "^OverVolt}";
	public const char qrCodeSeparator = '}';
	public const char userIdSeparator = 'i';
	public const char textureSeparator = '_';
	public const char textureNameStart = '@';
	public const char textureNameSeparator = '{';
	public const char textureNameSeparatorReplacer = '_';
	public const string textureSuffix = "_texture.png";
	public const string wwwUrl = "http://cars.example/car";
	public const string Scheme = "overvolt";
	public const string urlParameter = "?qrcode=";
	public const string downloadUrl = "http://cars.example/download";
	public const int QRCodeWidth = 256;
	public const int QRCodeHeight = 256;
	public const float fakeActionWaitPanel = 3.0F;
	public const float waitBeforeConsumeSharing = 2.0F;
	
	private static Cloud _instance;
	/// <summary>
	/// Evaluated once when the type is initialized; every local car file is read from and deleted
	/// in this folder.
	/// </summary>
	public static string carsPath = Application.persistentDataPath + Utils.separator + "Cars";
	
	/// <summary>
	/// The outer key is the car's integer Name; the inner OrderedDictionary maps FileName to
	/// CloudCar and keeps insertion order, which lets addCar put a car at index 0.
	/// </summary>
	private Dictionary<int, OrderedDictionary> cars;
	/**
	 * Keep track of all HttpManager operations linked with this object (like a thumbnail sync).
	 */
	private List<IP.OperationToken> operations;
	
	private bool isSynchronizing;
	private bool stopConsumingSynchronize;
	private Queue<CloudCar> synchronizing_cars;
	private bool isSharingCars;
	
	/// <summary>
	/// The first access also starts a backup-only synchronization, which does nothing unless there
	/// is a connection and the platform login is active.
	/// </summary>
	public static Cloud Instance {
		get {
			if(_instance == null) {
				_instance = new CloudGoogle();
				_instance.refreshCars(true);
			}
			return _instance;
		}
	}

	#region EVENTS
	public event Action onGetCloudFiles;

	#endregion EVENTS

	#region trigger events
	protected void fireOnGetCloudFiles() {
		if(onGetCloudFiles != null) {
			onGetCloudFiles();
		}
	}
	#endregion

	#region Abstract methods
	public abstract void logout();
	
	public abstract void checkLogin(Action<bool> callback, bool forceLogin = true, bool useCache = true);

	public abstract void getUserInfo(Action callback, Action errorCallback = null);
	
	public abstract void getUserImage(Action<Texture2D> callback, Action errorCallback = null);

	public abstract void getDir(Action callback, Action errorCallback = null);
	
	public abstract void getFiles(Action callback, Action errorCallback = null);
	
	/**
	 * Upload a file to cloud.
	 * 
	 * errorCallback: call setError next...
	 */
	public abstract void uploadFile(string filename, byte[] file, Action<string, string> callback, Action<float> onProgress = null, Action errorCallback = null);

	public abstract void downloadFile(string fileid, string filename, Action<byte[]> callback, Action<float> onProgress = null, Action errorCallback = null);

	public abstract void deleteFile(string fileid, string filename, Action callback, Action errorCallback = null);
	#endregion Abstract methods

	public Cloud refreshCars(bool justBackup, int carToSearch = -1, Action callback = null, Action<float> onProgress = null, Action errorCallback = null) {
		getLocalFiles();
		synchronize(carToSearch, justBackup, callback, onProgress, errorCallback);
		return this;
	}
	
	/// <summary>
	/// For a file "12_red_thumb.png", name_path is "12_red", Name is 12 and FileName is "red". The
	/// car is added only if "12_red_texture.png" also exists. FileName is only the segment after
	/// the first separator, and int.Parse throws if the part before it is not numeric.
	/// </summary>
	protected Cloud getLocalFiles() {
		if(!Directory.Exists(carsPath)) {
			Directory.CreateDirectory(carsPath);
		}
		List<string> cars_path = new List<string>(Directory.GetFiles(carsPath, "*.png"));
		foreach(string c in cars_path) {
			if(c.Contains(thumbSuffix)) {
				string name_path = c.Replace(carsPath + Utils.separator, string.Empty).Replace(thumbSuffix, string.Empty);
				string[] splitted_name = name_path.Split(textureSeparator);
				int name = int.Parse(splitted_name[0]);
				string filename = splitted_name[1];
				string tmp = carsPath + Utils.separator + name_path;
				if(cars_path.Contains(tmp + textureSuffix)) {
					// Loading passes sync false so that reading the folder does not start one
					// synchronization per car; a car already present only gets its values
					// refreshed.
					addCar(new CloudCar(name, filename, c, tmp + textureSuffix), true, false);
				}
			}
		}
		return this;
	}
	
	protected Cloud addOperation(OperationToken operation) {
		if(operations == null) {
			operations = new List<OperationToken>();
		}
		operations.Add(operation);
		return this;
	}
	
	protected Cloud deleteOperation(OperationToken operation) {
		if(operations != null) {
			operations.Remove(operation);
		}
		return this;
	}
	
	/// <summary>
	/// Tokens are cancelled but stay in the list until deleteOperation removes them.
	/// </summary>
	public Cloud cancelOperations() {
		if(operations != null) {
			foreach(OperationToken op in operations) {
				op.Cancel();
			}
		}
		return this;
	}
	
	public Cloud cancelOperationsAfter(int milliseconds) {
		if(operations != null) {
			foreach(OperationToken op in operations) {
				op.CancelAfter(milliseconds);
			}
		}
		return this;
	}
	
	/// <summary>
	/// Reloading after clearing leaves only cars that still have both local PNG files.
	/// </summary>
	protected Cloud clearOnlineCars(int carName = -1) {
		clearCars(carName);
		getLocalFiles();
		return this;
	}
	
	/// <summary>
	/// A known carName empties just that car's entries and keeps its key; -1 or an unknown name
	/// empties and removes everything.
	/// </summary>
	protected Cloud clearCars(int carName = -1) {
		if(cars != null) {
			if(carName != -1 && cars.ContainsKey(carName)) {
				cars[carName].Clear();
			} else {
				foreach(KeyValuePair<int, OrderedDictionary> pair in cars) {
					pair.Value.Clear();
				}
				cars.Clear();
			}
		}
		return this;
	}
	
	public OrderedDictionary getCars(int carName) {
		if(cars != null && cars.ContainsKey(carName)) {
			return cars[carName];
		}
		return null;
	}
	
	public CloudCar getCar(int carName, string fileName) {
		if(cars != null && cars.ContainsKey(carName) && cars[carName] != null && cars[carName].Contains(fileName)) {
			return (CloudCar)cars[carName][fileName];
		}
		return null;
	}
	
	/// <summary>
	/// A car already present is updated in place and triggers no sync. A new car is inserted and,
	/// when sync is true, a backup-only synchronization for its Name follows.
	/// </summary>
	public Cloud addCar(CloudCar car, bool asFirst = false, bool sync = true, Action callback = null, Action<float> onProgress = null, Action errorCallback = null) {
		if(cars == null) {
			cars = new Dictionary<int, OrderedDictionary>();
		}
		if(!cars.ContainsKey(car.Name)) {
			cars.Add(car.Name, new OrderedDictionary());
		}
		if(cars[car.Name].Contains(car.FileName)) {
			((CloudCar)cars[car.Name][car.FileName]).setValuesFrom(car);
		} else {
			if(asFirst) {
				cars[car.Name].Insert(0, car.FileName, car);
			} else {
				cars[car.Name].Add(car.FileName, car);
			}
			if(sync) {
				synchronize(car.Name, true, callback, onProgress, errorCallback);
			}
		}
		return this;
	}
	
	public Cloud deleteCar(CloudCar car, Action<bool> callback = null) {
		if(cars != null && cars.ContainsKey(car.Name)) {
			// Unsynced cars and store cars exist only locally, so deleting the two files and the
			// entry is enough.
			if(!car.isSynched() || car.FromStore) {
				File.Delete(car.ThumbPath);
				File.Delete(car.TexturePath);
				cars[car.Name].Remove(car.FileName);
				if(callback != null) {
					callback(true);
				}
			} else {
				// The remote thumbnail is deleted first, then the texture, and only then the local
				// files and entry. Either failure shows a modal and reports false.
				deleteFile(car.ThumbId, car.getOriginalThumbFileName(), () => {
					if(!string.IsNullOrEmpty(car.TextureId)) {
						deleteFile(car.TextureId, car.getOriginalTextureFileName(), () => {
							
							File.Delete(car.ThumbPath);
							File.Delete(car.TexturePath);
							cars[car.Name].Remove(car.FileName);
							if(callback != null) {
								callback(true);
							}
						}, () => {
							ModalPanel.Instance.ShowModal("error.tryLater", "!");
							if(callback != null) {
								callback(false);
							}
						});
					}
				}, () => {
					ModalPanel.Instance.ShowModal("error.tryLater", "!");
					if(callback != null) {
						callback(false);
					}
				});
			}
		}
		return this;
	}
	
	/// <summary>
	/// A carToSearch of -1 matches every car, and cars already queued are skipped. With justBackup,
	/// only unsynced cars that are local are queued; otherwise every unsynced car is.
	/// </summary>
	private void searchCarsToBeSynched(int carToSearch, bool justBackup)
	{
		if(cars != null) {
			foreach(KeyValuePair<int, OrderedDictionary> pair in cars) {
				if(pair.Value == null) {
					continue;
				}
				foreach(DictionaryEntry dict in pair.Value) {
					if(carToSearch == -1 || ((CloudCar)dict.Value).Name == carToSearch) {
						if(!synchronizing_cars.Contains((CloudCar)dict.Value)) {
							if(justBackup) {
								if(!((CloudCar)dict.Value).isSynched() && ((CloudCar)dict.Value).isLocal()) {
									synchronizing_cars.Enqueue((CloudCar)dict.Value);
								}
							} else {
								if(!((CloudCar)dict.Value).isSynched()) {
									synchronizing_cars.Enqueue((CloudCar)dict.Value);
								}
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The queue is actually cleared only at the next consumeSynchronize step. isSynchronizing is
	/// reset at once, so a new synchronize may start before that step runs.
	/// </summary>
	public void StopConsuming() {
		stopConsumingSynchronize = true;
		isSynchronizing = false;
	}
	
	/// <summary>
	/// Nothing happens without a connection or platform login. While sharing is running, the whole
	/// call is retried after 6 seconds. While a synchronization is running, the call is dropped and
	/// none of its callbacks fire.
	/// </summary>
	private Cloud synchronize(int carToSearch, bool justBackup, Action callback = null, Action<float> onProgress = null, Action errorCallback = null) {
		if(http.hasInternetConnection && User.isPlatformLogged()) {
			if(!isSharingCars) {
				if(!isSynchronizing) {
					stopConsumingSynchronize = false;
					if(synchronizing_cars == null) {
						synchronizing_cars = new Queue<CloudCar>();
					} else {
						synchronizing_cars.Clear();
					}
					D.E("SYNCHRONIZE CAR " + carToSearch);
					isSynchronizing = true;
					// Fetching the remote file list first lets isSynched reflect what is already
					// uploaded before cars are queued.
					getFiles(() => {
						
						searchCarsToBeSynched(carToSearch, justBackup);
						D.E("SYNCHRONIZE START: " + synchronizing_cars.Count);
						if(synchronizing_cars.Count > 0) {
							consumeSynchronize(carToSearch, justBackup, callback, onProgress, errorCallback);
						} else {
							D.E("NOTHING TO SYNC");
							isSynchronizing = false;
							// Sharing is attempted after waitBeforeConsumeSharing (2 seconds) even
							// when nothing needed syncing.
							Utils.CallDelayCoroutine(() => {
								consumeSharing();
							}, waitBeforeConsumeSharing);
						}
						
					}, () => {
						isSynchronizing = false;
						if(errorCallback != null) {
							errorCallback();
						}
					});
				}
			} else {
				D.E("SHARING CAR IS IN PROGRESS! RETRYING IN " + 6F + "s");
				Utils.CallDelayCoroutine(() => {
					synchronize(carToSearch, justBackup, callback, onProgress, errorCallback);
				}, 6F);
			}
		}
		return this;
	}
	
	/// <summary>
	/// The next car is dequeued only from the previous car's success callback, so uploads never run
	/// in parallel.
	/// </summary>
	private void consumeSynchronize(int carToSearch, bool justBackup, Action callback, Action<float> onProgress = null, Action errorCallback = null) {
		if(stopConsumingSynchronize) {
			isSynchronizing = false;
			stopConsumingSynchronize = false;
			synchronizing_cars.Clear();
			return;
		}
		if(synchronizing_cars.Count > 0) {
			CloudCar c = synchronizing_cars.Dequeue();
			D.E("SYNC CAR " + c.Name + "_" + c.FileName);
			c.sync(() => {
				// callback fires once, when the last queued car finishes, not once per car.
				if(synchronizing_cars.Count == 0) {
					isSynchronizing = false;
					D.E("SYNC DONE " + c.Name + "_" + c.FileName);
					if(callback != null) {
						callback();
					}
					Utils.CallDelayCoroutine(() => {
						consumeSharing();
					}, waitBeforeConsumeSharing);
				} else {
					consumeSynchronize(carToSearch, justBackup, callback, onProgress, errorCallback);
				}
			}, (v) => {
				if(onProgress != null) {
					onProgress(v);
				}
			}, () => {
				D.E("error on synchronize_car!");
				isSynchronizing = false;
				synchronizing_cars.Clear();
				if(errorCallback != null) {
					errorCallback();
				}
			});
		}
	}
	
	/// <summary>
	/// Entries are stored as "Name@FileName", so "12@red" looks up getCar(12, "red"). An entry
	/// whose car is gone is removed, and no further entry is tried on this call.
	/// </summary>
	public void consumeSharing() {
		string car = User.nextCarSharing();
		if(!string.IsNullOrEmpty(car)) {
			string[] splittedCar = car.Split(textureNameStart);
			CloudCar ccar = Instance.getCar(int.Parse(splittedCar[0]), splittedCar[1]);
			if(ccar != null) {
				_shareCar(ccar);
				return;
			} else {
				User.delCarSharing(car);
			}
		}
	}
	
	public void shareCar(CloudCar car) {
		// Path.GetFileName keeps only the text after the last directory separator of the combined
		// key.
		User.addCarSharing(Path.GetFileName(car.Name + "@" + car.FileName));
		consumeSharing();
	}

	/// <summary>
	/// checkLogin is called with forceLogin false and useCache true, so a logged-out user is not
	/// prompted and nothing is shared. If another share is running, this one only logs, because
	/// that share's completion calls consumeSharing again.
	/// </summary>
	private void _shareCar(CloudCar car) {
		if(http.hasInternetConnection) {
			checkLogin((logged) => {
				if(logged) {
					if(SocialManager.isLogged()) {
						if(!isSynchronizing) {
							if(!isSharingCars) {
								D.L("carSharing: " + car.Name + "_" + car.FileName, LogType.Error);
								isSharingCars = true;
								if(!car.isSynched()) {
									D.E("sharingCar with sync");
									// An unsynced car is uploaded first so that it has the file
									// ids sharingCar needs.
									car.sync(() => {
										this.sharingCar(car, this.shareCallback);
									}, null, () => {this.shareErrorCallback();});
								} else {
									D.E("sharingCar without sync");
									this.sharingCar(car, this.shareCallback);
								}
							} else {
								D.E("ANOTHER SHARING IS IN PROGRESS!");
							}
						} else {
							D.E("SYNCHRONIZING IS IN PROGRESS! RETRYING IN: " + 6F + "s");
							Utils.CallDelayCoroutine(() => {
								consumeSharing();
							}, 6F);
						}
					} else {
						D.E("NOT LOGGED ON FACEBOOK!");
					}
				}
			}, false, true);
		}
	}
	
	/// <summary>
	/// Store cars already have public URLs, so file sharing is skipped. Other cars share the
	/// thumbnail and then the texture, and the URLs are read before those calls.
	/// </summary>
	private void sharingCar(CloudCar car, Action<CloudCar, Texture2D> callback) {
		if(car.FromStore) {
			innserSharingCar(car, car.ThumbUrl, car.TextureUrl, callback);
		} else {
			string carThumbUrl = car.ThumbUrl;
			string carTextureUrl = car.TextureUrl;
			D.L("sharingThumb: " + car.ThumbId + " " + car.Name + "_" + car.FileName, LogType.Error);
			((CloudGoogle)Instance).shareFile(car.ThumbId, car.FileName, () => { //onSharingFileThumb
				D.L("sharingThumb DONE!: " + car.ThumbId + " " + car.Name + "_" + car.FileName, LogType.Error);
				D.L("sharingTexture: " + car.ThumbId + " " + car.Name + "_" + car.FileName, LogType.Error);
				((CloudGoogle)Instance).shareFile(car.TextureId, car.FileName, () => { //onSharingFileTexture
					D.L("sharingTexture DONE!: " + car.ThumbId + " " + car.Name + "_" + car.FileName, LogType.Error);
					innserSharingCar(car, carThumbUrl, carTextureUrl, callback);
				}, shareErrorCallback);
			}, shareErrorCallback);
		}
	}
	
	/// <summary>
	/// An empty result string removes the entry from the queue. Any other result leaves it queued,
	/// so the following consumeSharing picks it up again.
	/// </summary>
	private void shareCallback(CloudCar car, Texture2D data) {
		string postmessage = Translate.l("facebook.shareCar.1", false);
		postmessage += " \n" + car.getUrl();
		SocialManager.postImage(data.EncodeToPNG(), postmessage, (str, obj) => {
			if(string.IsNullOrEmpty(str)) {
				//close it
				User.delCarSharing(Path.GetFileName(car.Name + "@" + car.FileName));
			}
			isSharingCars = false;
			consumeSharing();
		});
	}
	
	/// <summary>
	/// Clears the sharing flag before scheduling the retry; otherwise _shareCar would find
	/// isSharingCars still set and never share again.
	/// </summary>
	private void shareErrorCallback() {
		isSharingCars = false;
		Utils.CallDelayCoroutine(() => {
			consumeSharing();
		}, 6F);
		WaitPanel.Instance.CloseModal();
		ModalPanel.Instance.ShowModal("facebook.retry", "!");
	}
	
	private void innserSharingCar(CloudCar car, string carThumbUrl, string carTextureUrl, Action<CloudCar, Texture2D> callback) {
		// The composed image is built only after the short URL request succeeds.
		Server.shortUrl(car.FileName, car.getQRCodeData(carTextureUrl), carThumbUrl,
			(object response, string json, ResponsePackage resp) => {
				Texture2D bkg = Resources.Load("Textures/shareTexture") as Texture2D;
				Texture2D thumb = car.getThumb(Utils.Compression.none);
				Texture2D final = new Texture2D(bkg.width, bkg.height, TextureFormat.RGB24, false);
				final.SetPixels32(bkg.GetPixels32());
				int x = 256;
				int y = 462;
				// Only fully opaque thumbnail pixels are copied, so partly transparent pixels
				// leave the background visible.
				for(int i=0; i<thumb.width; i++) {
					for(int j=0; j<thumb.height; j++) {
						if(thumb.GetPixel(i, j).a == 1F) {
							final.SetPixel(x + i, y + j, thumb.GetPixel(i, j));
						}
					}
				}
				Texture2D.Destroy(thumb);
				string url = car.getUrl();
				// The QR code encodes car.getUrl and is drawn over the background at a second
				// offset.
				IP.QRCodeWrapper.write((data) => {
					Texture2D tex = new Texture2D(QRCodeWidth, QRCodeHeight, TextureFormat.RGB24, false);
					tex.LoadImage(data);
					x = 723; 
					y = 110;
					for(int i=0; i<QRCodeWidth; i++) {
						for(int j=0; j<QRCodeHeight; j++) {
							final.SetPixel(x + i, y + j, tex.GetPixel(i, j));
						}
					}
					Texture2D.Destroy(tex);
					// Apply commits the SetPixel writes. final is destroyed right after callback
					// returns, so the callback must use it synchronously, as shareCallback does by
					// encoding it to PNG.
					final.Apply();
					if(callback != null) {
						callback(car, final);
					}
					Texture2D.Destroy(final);
				}, url, QRCodeWidth, QRCodeHeight, 1);
			}, (www, resp) => { //errorCallback
				isSharingCars = false;
				Utils.CallDelayCoroutine(() => {
					consumeSharing();
				}, 6F);
			});
	}
}
