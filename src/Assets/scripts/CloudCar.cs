/*
 * Models one car's thumbnail and texture images across three places: local files (ThumbPath,
 * TexturePath), a cloud copy (ThumbId or TextureId plus ThumbUrl or TextureUrl) and, for file
 * names holding '@', a store whose ids and URLs are derived from FileName on first read. sync
 * starts a loop in _sync that performs one missing download or upload per pass through
 * Cloud.Instance. On success it re-enters itself until isSynched sees all six values set, then
 * raises syncComplete and calls the caller back. isSynching blocks a second sync while one is in
 * flight and is changed only inside _sync. The path and file-name helpers share the
 * Name_FileName_thumb.png and Name_FileName_texture.png naming used when downloads are written to
 * disk.
 */
using System;
using System.IO;
using UnityEngine;

public class CloudCar {

    #region "Private vars that should be accessed through properties"


    /// <summary>
    /// Numeric car identifier despite its name; it prefixes every derived file name and picks the
    /// store folder in storeUri.
    /// </summary>
    private int name;
    /// <summary>
    /// Backing fields for the getters that go through storeData; an empty value is filled in lazily
    /// for store cars, and the upload callbacks write these fields directly instead of using the
    /// setters.
    /// </summary>
    private string thumbId;
    private string thumbPath;
    private string thumbUrl;

    private string textureId;
    private string texturePath;
    private string textureUrl;

    private string fileName;

    private bool isNew;
    private bool isSynching;

    #endregion

    /// <summary>
    /// All paths, ids and URLs start null, so isSynched is false until sync or setValuesFrom
    /// supplies them (store cars get ids and URLs derived when read).
    /// </summary>
    public CloudCar(int name, string fileName)
    {
        this.Name = name;
        this.FileName = fileName;
    }

    /// <summary>
    /// Used for cars listed from the cloud: ids and URLs are set but no local paths, so the first
    /// _sync passes download both images.
    /// </summary>
    public CloudCar(int name, string fileName, string thumbId, string thumbUrl, string textureId, string textureUrl)
    {
        this.Name = name;
        this.FileName = fileName;
        ThumbId = thumbId;
        ThumbUrl = thumbUrl;
        TextureId = textureId;
        TextureUrl = textureUrl;
    }

    /// <summary>
    /// Used for cars that exist only locally; _sync uploads both images to obtain ids and URLs.
    /// </summary>
    public CloudCar(int name, string fileName, string thumbPath, string texturePath)
    {
        this.Name = name;
        this.FileName = fileName;
        ThumbPath = thumbPath;
        TexturePath = texturePath;
    }

    #region "Public Events"

    /// <summary>
    /// Raised by _sync once every value is present, just before the per-call callback.
    /// </summary>
    public event Action syncComplete;

    #endregion

    #region "Public variable with getters and setters"

    public int Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    /// <summary>
    /// Reading ThumbId, ThumbUrl, TextureId or TextureUrl may write the field, because storeData
    /// caches a derived value through the setter for store cars.
    /// </summary>
    public string ThumbId
    {
        get
        {
            return storeData(StoreItem.ThumbId, thumbId);
        }
        set
        {
            thumbId = value;
        }
    }

    public string ThumbPath
    {
        get
        {
            return thumbPath;
        }
        set
        {
            thumbPath = value;
        }
    }

    public string ThumbUrl
    {
        get
        {
            return storeData(StoreItem.ThumbUrl, thumbUrl);
        }
        set
        {
            thumbUrl = value;
        }
    }
    public string TextureId
    {
        get
        {
            return storeData(StoreItem.TextureId, textureId);
        }
        set
        {
            textureId = value;
        }
    }

    public string TexturePath
    {
        get
        {
            return texturePath;
        }
        set
        {
            texturePath = value;
        }
    }

    public string TextureUrl
    {
        get
        {
            return storeData(StoreItem.TextureUrl, textureUrl);
        }
        set
        {
            textureUrl = value;
        }
    }

    public string FileName
    {
        get
        {
            return fileName;
        }
        set
        {
            fileName = value;
        }
    }

    public bool IsNew
    {
        get
        {
            return isNew;
        }
        set
        {
            isNew = value;
        }
    }

    /// <summary>
    /// Read-only; only _sync changes the flag.
    /// </summary>
    public bool IsSynching
    {
        get
        {
            return isSynching;
        }
    }

    /// <summary>
    /// A car counts as a store car when FileName holds an '@'; this decides whether storeData
    /// derives values.
    /// </summary>
    public bool FromStore
    {
        get
        {
            return FileName.Contains('@'.ToString());
        }
    }

    #endregion

    #region "Public have logic functions"

    /// <summary>
    /// Returns stringDefault when it holds text. Otherwise, for store cars, it derives the value
    /// from FileName, stores it through the matching setter so later reads skip derivation, and
    /// returns it. Ids are the whole FileName. URLs use the second '@'-separated segment with '{'
    /// separators turned into '_', plus a suffix: FileName "x@blue{2" gives "blue_2_texture.png",
    /// which is passed to storeUri. Non-store cars get stringDefault back unchanged, which may be
    /// null or empty.
    /// </summary>
    private string storeData(StoreItem item, string stringDefault)
    {
        if (!string.IsNullOrEmpty(stringDefault))
        {
            return stringDefault;
        }
        else
        {
            if (FromStore)
            {
                if (item == StoreItem.ThumbId)
                {
                    // The setter call makes the derived id stick; returning ThumbId re-reads the
                    // now non-empty field, so no second derivation happens.
                    ThumbId = FileName;
                    return ThumbId;
                }

                if (item == StoreItem.TextureId)
                {
                    TextureId = FileName;
                    return TextureId;
                }

                // FromStore guarantees at least one '@', so index 1 exists.
                string[] fileSplit1 = FileName.Split('@');
                string[] fileSplit2 = fileSplit1[1].Split('{');
                string fileNameNoExt = string.Join('_'.ToString(), fileSplit2);
                if (item == StoreItem.TextureUrl)
                {
                    fileNameNoExt += "_texture.png";
                    TextureUrl = storeUri(fileNameNoExt);
                    return TextureUrl;
                }

                if (item == StoreItem.ThumbUrl)
                {
                    fileNameNoExt += "_thumb.png";
                    ThumbUrl = storeUri(fileNameNoExt);
                    return ThumbUrl;
                }

                return stringDefault;
            }
            else
            {
                return stringDefault;
            }
        }
    }

    /// <summary>
    /// Copies the four cloud values from car only when all of them are non-empty. Failing that, it
    /// copies both local paths only when both are set; otherwise this car is left unchanged.
    /// Reading car's getters can derive store values on car itself. Returns this for chaining.
    /// </summary>
    public CloudCar setValuesFrom(CloudCar car)
    {
        if (!(string.IsNullOrEmpty(car.ThumbId) || string.IsNullOrEmpty(car.TextureId) || string.IsNullOrEmpty(car.ThumbUrl) || string.IsNullOrEmpty(car.TextureUrl)))
        {
            ThumbId = car.ThumbId;
            ThumbUrl = car.ThumbUrl;

            TextureId = car.TextureId;
            TextureUrl = car.TextureUrl;
        }
        else if (!(string.IsNullOrEmpty(car.ThumbPath) || string.IsNullOrEmpty(car.TexturePath)))
        {
            ThumbPath = car.ThumbPath;
            TexturePath = car.TexturePath;
        }

        return this;
    }

    /// <summary>
    /// True only when both images have a local path, an id and a URL; this is the stop condition of
    /// _sync.
    /// </summary>
    public bool isSynched()
    {
        if (string.IsNullOrEmpty(ThumbPath) || string.IsNullOrEmpty(ThumbId) || string.IsNullOrEmpty(ThumbUrl) || string.IsNullOrEmpty(TexturePath) || string.IsNullOrEmpty(TextureId) || string.IsNullOrEmpty(TextureUrl))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// True when both local paths are set, whatever the cloud values are.
    /// </summary>
    public bool isLocal()
    {
        if (!(string.IsNullOrEmpty(ThumbPath) || string.IsNullOrEmpty(TexturePath)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when all four cloud values are present; for store cars these derive from FileName, so
    /// such a car reads as online straight away.
    /// </summary>
    public bool isOnline()
    {
        if (!(string.IsNullOrEmpty(ThumbId) || string.IsNullOrEmpty(ThumbUrl) || string.IsNullOrEmpty(TextureId) || string.IsNullOrEmpty(TextureUrl)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Destination for a downloaded thumbnail under Cloud.carsPath: Name 3 and FileName "red" give
    /// 3_red_thumb.png.
    /// </summary>
    public string getThumbPath()
    {
        return Cloud.carsPath + Utils.separator + Name + "_" + fileName + "_thumb.png";
    }

    public string getTexturePath()
    {
        return Cloud.carsPath + Utils.separator + Name + "_" + fileName + "_texture.png";
    }

    /// <summary>
    /// Loads the file at the thumbnail path; LoadImage replaces the initial 512x512 size with the
    /// image's own size. Compression high compresses with high quality, low with normal quality,
    /// and any other value leaves the texture uncompressed.
    /// </summary>
    public Texture2D getThumb(Utils.Compression compress)
    {
        Texture2D texture = new Texture2D(512, 512);
        texture.LoadImage(Utils.ReadAllBytes(thumbPath));
        if(compress == Utils.Compression.high)
        {
            texture.Compress(true);
        }
        else if (compress == Utils.Compression.low)
        {
            texture.Compress(false);
        }

        return texture;
    }

    /// <summary>
    /// Same loading as getThumb for the texture path, never compressed.
    /// </summary>
    public Texture2D getTexture()
    {
        Texture2D texture = new Texture2D(512, 512);
        texture.LoadImage(Utils.ReadAllBytes(texturePath));

        return texture;
    }

    #endregion

    #region "Protected upload / download methods"

    /// <summary>
    /// Fetches the thumbnail by ThumbId and ThumbUrl, writes it to getThumbPath and records that
    /// path, so the next _sync pass sees a local thumbnail. Without an internet connection,
    /// errorCallback runs at once and nothing is requested.
    /// </summary>
    protected void downloadThumb(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        if (http.hasInternetConnection)
        {
            D.L("downloadThumb: " + Name + "_" + FileName);

            Cloud.Instance.downloadFile(ThumbId, ThumbUrl, (data) =>
            {
                D.L("downloadThumb: " + Name + "_" + FileName + " DOWNLOADED! " + data.Length + " Writing to file: " + getThumbPath());

                // The path is recorded before the write, and the callback afterwards is what lets
                // _sync continue.
                ThumbPath = getThumbPath();

                Utils.WriteAllBytes(ThumbPath, data);

                if (callback != null)
                {
                    callback();
                }
            }, onProgress, errorCallback);
        }
        else
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }
    }
    
    /// <summary>
    /// Texture counterpart of downloadThumb, writing to getTexturePath.
    /// </summary>
    protected void downloadTexture(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        if (http.hasInternetConnection)
        {
            D.L("downloadTexture: " + Name + "_" + FileName);

            Cloud.Instance.downloadFile(TextureId, TextureUrl, (data) =>
            {
                D.L("downloadTexture: " + Name + "_" + FileName + " DOWNLOADED! " + data.Length);

                TexturePath = getTexturePath();
                Utils.WriteAllBytes(TexturePath, data);

                if (callback != null)
                {
                    callback();
                }
            }, onProgress, errorCallback);
        }
        else
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }
    }
    
    /// <summary>
    /// Uploads the bytes at the thumbnail path under its bare file name, then stores the returned
    /// id and source as thumbId and thumbUrl so the next _sync pass finds the cloud values.
    /// </summary>
    protected void uploadThumb(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        if(http.hasInternetConnection)
        {
            D.L("uploadThumb: " + Name + "_" + FileName);
            
            Cloud.Instance.uploadFile(Path.GetFileName(thumbPath), Utils.ReadAllBytes(thumbPath), (id, source) =>
            {
                D.L("uploadThumb: " + Name + "_" + FileName + " UPLOADED! " + id + " " + source);
                
                thumbId = id;
                thumbUrl = source;

                if(callback != null)
                {
                    callback();
                }
            }, onProgress, errorCallback);
        }
        else
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }
    }
    
    protected void uploadTexture(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        if(http.hasInternetConnection)
        {
            D.L("uploadTexture: " + Name + "_" + FileName);

            Cloud.Instance.uploadFile(Path.GetFileName(texturePath), Utils.ReadAllBytes(texturePath), (id, source) =>
            {
                D.L("uploadTexture: " + Name + "_" + FileName + " UPLOADED! " + id + " " + source);

                textureId = id;
                textureUrl = source;

                if(callback != null)
                {
                    callback();
                }
            }, onProgress, errorCallback);
        }
        else
        {
            if (errorCallback != null)
            {
                errorCallback();
            }
        }
    }

    #endregion
    
    #region "Public functions to sync on cloud"

    /// <summary>
    /// Starts a sync unless one is already running; a call made while IsSynching is true is
    /// ignored, and none of its callbacks run.
    /// </summary>
    public void sync(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        if (!IsSynching)
        {
            _sync(callback, onProgress, errorCallback);
        }
    }

    #endregion

    #region "Private functions to sync on cloud"

    /// <summary>
    /// Performs at most one transfer per call, trying in order: download thumbnail, download
    /// texture, upload thumbnail, upload texture. A download applies when the local path is missing
    /// but the id and URL exist; an upload applies when the path exists but the id or URL is
    /// missing. Each success handler is syncAgain, which re-enters this method, so the chain ends
    /// only when isSynched holds or a step fails. Example: a local-only car uploads its thumbnail
    /// on pass one and its texture on pass two, and on pass three syncComplete and callback fire.
    /// </summary>
    private void _sync(Action callback, Action<float> onProgress = null, Action errorCallback = null)
    {
        // Clears the flag before reporting failure so a later sync can start; syncAgain hands this
        // wrapper down, so a failure at any depth resets the flag and reaches the caller's
        // errorCallback.
        Action internalErrorCallback = ()=>
        {
            isSynching = false;
            if(errorCallback != null)
            {
                errorCallback();
            }
        };

        Action syncAgain = ()=>{
            _sync(callback, onProgress, internalErrorCallback);
        };

        if(!isSynched())
        {
            // Set before any transfer so sync rejects overlapping calls.
            isSynching = true;
            D.L(ToString());
            if(string.IsNullOrEmpty(ThumbPath) && !string.IsNullOrEmpty(ThumbId) && !string.IsNullOrEmpty(ThumbUrl))
            {
                downloadThumb(syncAgain, onProgress, internalErrorCallback);
            }
            else if(string.IsNullOrEmpty(TexturePath) && !string.IsNullOrEmpty(TextureId) && !string.IsNullOrEmpty(TextureUrl))
            {
                downloadTexture(syncAgain, onProgress, internalErrorCallback);
            }
            else if(!string.IsNullOrEmpty(ThumbPath) && (string.IsNullOrEmpty(ThumbId) || string.IsNullOrEmpty(ThumbUrl)))
            {
                uploadThumb(syncAgain, onProgress, internalErrorCallback);
            }
            else if(!string.IsNullOrEmpty(TexturePath) && (string.IsNullOrEmpty(TextureId) || string.IsNullOrEmpty(TextureUrl)))
            {
                uploadTexture(syncAgain, onProgress, internalErrorCallback);
            }
            else
            {
                // No step applies, for example when an image's path, id and URL are all empty, so
                // the sync ends as a failure.
                internalErrorCallback();
            }
        }
        else
        {
            // Complete: clear the flag, then notify subscribers and the caller.
            isSynching = false;
            if (syncComplete != null) {
                syncComplete ();
            }

            if(callback != null)
            {
                callback();
            }
        }
    }

    #endregion

    #region "ToString override"

    /// <summary>
    /// Lists Name, FileName, the sync state and the name of every empty value. isSynched runs first
    /// and, through the getters, caches any store-derived ids and URLs, so those fields are already
    /// filled when checked.
    /// </summary>
    public override string ToString()
    {
        string result = Name + " " + FileName + " " + (isSynched() ? "synched" : "not synched") + " ";
        if (string.IsNullOrEmpty(thumbPath))
        {
            result += " thumbPath";
        }

        if (string.IsNullOrEmpty(thumbId))
        {
            result += " thumbId";
        }

        if (string.IsNullOrEmpty(thumbUrl))
        {
            result += " thumbUrl";
        }

        if (string.IsNullOrEmpty(texturePath))
        {
            result += " texturePath";
        }

        if (string.IsNullOrEmpty(textureId))
        {
            result += " textureId";
        }

        if (string.IsNullOrEmpty(textureUrl))
        {
            result += " textureUrl";
        }

        return result;
    }

    #endregion

    #region "Private functions for data storage"

    /// <summary>
    /// Builds the store address from a fixed base, a folder named "car" plus Name, and the escaped
    /// file name.
    /// </summary>
    private string storeUri(string file)
    {
        string result = "http://texturestore.example/carTextures/colouredTextures/"
            +"car" + Name + "/"
            + Uri.EscapeDataString(file);

        return result;
    }

    #endregion

    #region "Public functions to share"

    /// <summary>
    /// Joins a fixed prefix, Name, FileName and the given texture URL with '}' separators.
    /// </summary>
    public string getQRCodeData(string textureUrl)
    {
        return "^OverVolt}" + Name + "}" + FileName + "}" + textureUrl;
    }

    /// <summary>
    /// Escapes Cloud.wwwUrl followed by FileName as one URI.
    /// </summary>
    public string getUrl()
    {
        return Uri.EscapeUriString(Cloud.wwwUrl + FileName);
    }

    /// <summary>
    /// Same name getThumbPath uses, without the directory.
    /// </summary>
    public string getOriginalThumbFileName()
    {
        return Name + "_" + FileName + "_thumb.png";
    }

    public string getOriginalTextureFileName()
    {
        return Name + "_" + FileName + "_texture.png";
    }

    #endregion

    #region "Enums relative to this class"

    /// <summary>
    /// Selects which value storeData derives.
    /// </summary>
    public enum StoreItem
    {
        ThumbUrl,
        TextureUrl,
        ThumbId,
        TextureId
    }

    #endregion

}
