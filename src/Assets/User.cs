using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

using UnityEngine;

using IP;

public class User
{
	#region Public statics variables
	private const int defaultMoney = 1500;
	private const int moneySeed = 981;
	private const int TOTAL_LEVEL = 10;
	
	// Multiplayer difficulty
	private const int DEFAULT_MULTI_MULTIPLIER = 3;
	private const int RACE_CARS_NUM = 3;
	private const int EASY_WORLD_MULTIPLIER = 2;
	private const int MEDIUM_WORLD_MULTIPLIER = 1;
	private const int HARD_WORLD_MULTIPLIER = 0;
	
	// Current User Logged
	public static MUser CurrentUser = null;
		
	// User ID Logged in Server
	private static int currentUserId = -1;
		
	// State Change not saved
	public static bool hasStateChange = false;
	
	// ID Logged from the Server For Actions
	public static string loginID = null;
		
	//Privates Cache Variables ID
	private static string ppIsPremiun;
	private static string ppSlotLevel;
	private static string ppUserId;
	private static string ppLoginId;
	private static string ppLoginType;
	private static string ppUserEmail;
	private static string ppUrlQrcode;
	private static string ppUserName;
	private static string ppUserHash;
	private static string ppClientVersion;
	private static string ppUserVersion;
	private static string ppMusicVolume;
	private static string ppSFXVolume;
	private static string ppAudio;
	private static string ppRaceCamera;
	private static string ppFBInvites;
	private static string ppCurrentCar;
	private static string ppUserFakeMoney;
	private static string ppUserMoney;
	public static string ppPlatformLogin;
	private static string ppSocialLogged;
	private static string ppUserRankScore;
	private static string ppUserRankPosition;
	private static string ppAchievementsNotification;
	private static string ppDisabledNotification;
	private static string ppCarSharing;
	private static Texture2D defaultTextureImage = null;
	
	private User() {
	}
	
	/// <summary>
	/// Static field initializers run before this body, so the null initializer of SaveGame runs
	/// first and the hash assigned here replaces it. The hashed keys are built once. restoreDefault
	/// then runs on the first access to any User member, so that first access can write to PPCache
	/// and start a network call.
	/// </summary>
	static User() {
		// Init Variable Hash Cache
		ppIsPremiun = Utils.hash("uPremium");
		ppSlotLevel = Utils.hash("uSl");
		ppUserId = Utils.hash("uid");
		ppLoginId = Utils.hash("uLoginId");
		ppLoginType = Utils.hash("uLoginType");
		ppUserEmail = Utils.hash("uEmail");
		ppUrlQrcode = Utils.hash("customcarqrcode");
		ppUserName = Utils.hash("uName");
		ppUserHash = Utils.hash("uHash");
		ppClientVersion = Utils.hash("cVersion");
		ppUserVersion = Utils.hash("uVersion");
		ppMusicVolume = Utils.hash("music");
		ppSFXVolume = Utils.hash("sfx");
		ppAudio = Utils.hash("audio");
		ppRaceCamera = Utils.hash("raceCam");
		ppFBInvites = Utils.hash("FbInvites");
		ppCurrentCar = Utils.hash("cC");
		ppUserFakeMoney = Utils.hash("uFM");
		ppUserMoney = Utils.hash("uM");
		ppPlatformLogin = Utils.hash("vS");
		ppSocialLogged = Utils.hash("vSocial");
		ppUserRankScore = Utils.hash("uRaScore");
		ppUserRankPosition = Utils.hash("uRaPosi");
		ppAchievementsNotification = Utils.hash("uAchieNot");
		ppDisabledNotification = Utils.hash("uDisNoti");
		ppCarSharing = Utils.hash("carSharing");
		SaveGame = Utils.hash("SaveGame");
		ppTutorialTexture = Utils.hash("tutT");
		ppLastLaunchDate = Utils.hash("lastLaunchDate");
		ppNumMPPlayed = Utils.hash("mppplayed");
		
		// Try Restore/Init Defaul USER
		restoreDefault();
	}
	#endregion
	
	#region Events
    public static event System.Action<int> OnMoneyChange;
    public static event System.Action OnRankingChange;
    public static event System.Action<string> OnAchievement;
	#endregion
	
	#region Public methods
	//Restore/Init USER
	private static void restoreDefault() {
		// Check Defaul Cars
		if(!isWorldUnlocked(1))
			setWorldUnlocked(1, true);
		
		// Check Default
		if(!isCarOwned(100)) {
			// Assign Default Car
			setCarOwned(100, true,false);
			
			// Assign Default PowerUp
			setPowerUpType(0, IPowerUp.powerUpType.rocket);
			setPowerUpCount(0, 1);
			
			//Register New User On Server
			Client.firstRun = true;
			http.TestConnection(delegate(bool conn){
				if(conn){
					Server.RegisterUser(delegate (object r, string j, ResponsePackage rp) {
						D.L("NEW USER REGISTERED!!!", LogType.Log);
					}, null, false);
				}
			});
		}
		
		// Update Last Launch
		UpdateLastLaunch();
		
		// The setters above raise hasStateChange, so it is reset after the defaults are written.
		currentUserId = PPCache.GetInt(ppUserId,-1);
		hasStateChange = false;
	}
	
	// Delete ALl USERS DATA/Init USER
	public static void deleteLocalData() {
		AchievementManager.points = 0;
		
		// Wipes every key. restoreDefault then sees no car 100 and treats this as a fresh install,
		// including a new server registration.
		PPCache.DeleteAll();
		// Try Restore/Init Defaul USER
		restoreDefault();
	}
	#endregion
	
	#region User Premium
	// Verifica se o User se tornou premium
	public static bool isPremium() {
		return PPCache.GetBool(ppIsPremiun,false);
	}
	
	// Define se o User se tornou premium
	public static void setPremium(bool prm) {
		PPCache.SetBool(ppIsPremiun, prm);
		hasStateChange = true;
	}
	
	// Gives premium reward
	public static void AssignPremium(bool giveReward = true) {
        setPremium(true);
        
        if (giveReward)
            addUserMoney(PurchasePanel._premiumReward);
	}
	#endregion
	
	#region Slot Status
	public static int getSlotLevel() {
		return PPCache.GetInt(ppSlotLevel,0);
	}
	
	public static void setSlotLevel(int level) {
		PPCache.SetInt(ppSlotLevel, level);
		hasStateChange = true;
	}
	#endregion
	
	#region USER ID
	// ID do user Logado ao server
	public static int getUserId() {
		return PPCache.GetInt(ppUserId,-1);
	}
	
	// ID do user logado ao server
	public static void setUserId(int uid) {
		// Updates the cached id, and also pushes it to the analytics SDKs when they are
		// instantiated.
		PPCache.SetInt(ppUserId, uid);
		currentUserId = uid;
		
		// Init Flurry & Distimo User ID
		if(Flurry.IsIntanced()) { Flurry.Instance.SetUserId(uid.ToString()); }
		if(DistimoIP.IsIntanced()) { DistimoIP.Instance.setUserID(uid.ToString()); }
	}
	#endregion
	
    #region UserId / LoginType
    public static string GetLoginId()
    {
        return PPCache.GetString(ppLoginId, null);
    }

    public static void setLoginId(string lid)
    {
        PPCache.SetString(ppLoginId, lid);
    }

    public static MUserAccount.AccountType GetLoginType()
    {
        return (MUserAccount.AccountType) PPCache.GetInt(ppLoginType, (int) MUserAccount.AccountType.NONE);
    }
	
	public static void setLoginType(MUserAccount.AccountType type)
	{
        PPCache.SetInt(ppLoginType, (int) type);
	}
	#endregion
	
	#region Email
	public static void setEmail(string email) {
		PPCache.SetString(ppUserEmail, email);
	}
	
	// Retorna o email do usuario
	public static string getEmail() {
		return PPCache.GetString(ppUserEmail,string.Empty);
	}
	#endregion

    #region QRCode URL
    public static void setUrlQRCode(string qrcode)
    {
        PPCache.SetString(ppUrlQrcode, qrcode);
    }

    // Retorna o URL QRCODE
    public static string getUrlQRCode()
    {
        return PPCache.GetString(ppUrlQrcode, string.Empty);
    }
	#endregion

	#region User Name
	// Retorna o nome do usuario
	public static string getUserName() {
		return PPCache.GetString(ppUserName,"UserName");
	}
	
	// Define o nome do usuario
	public static void setUserName(string uname) {
		// Null or empty names are stored as the same default the getter returns.
		if(string.IsNullOrEmpty(uname))
			uname = "UserName";
		
		PPCache.SetString(ppUserName, uname);
	}
	#endregion
	
	#region HASH USER
	// Retorna o Hash UserName
	public static string GetUserHash() {
		return PPCache.GetString(ppUserHash,"Hash");
	}
	
	// Define o Hash UserName
	public static void setUserHash(string h) {
		PPCache.SetString(ppUserHash, h);
	}
	#endregion
	
	#region Client Version
	// Retorna a version do client atual
	public static int GetClientVersion() {
		return PPCache.GetInt(ppClientVersion, 0);
	}
	
	// Define a version do Client
	public static void SetClientVersion(int ver) {
		PPCache.SetInt(ppClientVersion, ver);
	}
	#endregion
	
	#region User Version
	// Retorna a version do USER atual
	public static int GetUserVersion() {
		return PPCache.GetInt(ppUserVersion, 0);
	}
	
	// Define a version do USER
	public static void SetUserVersion(int ver) {
		PPCache.SetInt(ppUserVersion, ver);
	}
	#endregion
	
	#region Musicas volume
	// Retorna o Volume de Musica atual - 0 ~ 1
	public static float GetMusicVolume(bool checkAudio = false) {
		// With checkAudio set, a disabled audio switch reads as silence without touching the
		// stored volume.
		if(checkAudio && !isAudioEnabled())
			return 0f;
		
		return PPCache.GetFloat(ppMusicVolume, 1.0f);
	}
	
	// Define o Volume da Musica
	public static void SetMusicVolume(float val) {
		// Stored volume is clamped to 0 to 1.
		PPCache.SetFloat(ppMusicVolume, Mathf.Clamp01(val));
	}
	#endregion
	
	#region Efeito Sonoros volume
	// Retorna o Volume de Efeitos Sonoros atual - 0 ~ 1
	public static float GetSFXVolume(bool checkAudio = false) {
		if(checkAudio && !isAudioEnabled())
			return 0f;
		
		return PPCache.GetFloat(ppSFXVolume, 1.0f);
	}
	
	// Define o Volume dos Efeitos Sonoros
	public static void SetSFXVolume(float val) {
		PPCache.SetFloat(ppSFXVolume, Mathf.Clamp01(val));
	}
	#endregion
	
	#region Audio efeitos (On/Off)
	// Verifica se os Audio esta acionado
	public static bool isAudioEnabled() {
		return PPCache.GetBool(ppAudio, true);
	}
	
	// Define o estado do Audio - on/off
	public static void setAudioEnabled(bool enabled) {
		PPCache.SetBool(ppAudio, enabled);
	}
	#endregion
	
	#region Race Camera
	// Retorna a camera actual
	public static int getRaceCamera() {
		return PPCache.GetInt(ppRaceCamera, 0);
	}
	
	// Define a Camera a ser usada
	public static void setRaceCamera(int camera) {
		PPCache.SetInt(ppRaceCamera, camera);
	}
	#endregion
	
	#region Race Points
	// Retorna os pontos da war Mundo/Fase
	private static string ppLevelPoints(int world, int level) {
		// The "L" separator keeps keys distinct. For example, world 1 level 11 ("pW1L11") differs
		// from world 11 level 1 ("pW11L1").
		return Utils.hash("pW"+world+"L"+level);
	}
	
	// Retorna os pontos da fase Mundo/Fase
	public static int getLevelPoints(int world, int level) {
		return PPCache.GetInt(ppLevelPoints(world, level), 0);
	}
	
	// Define os pontos da fase Mundo/Fase
	public static void setLevelPoints(int world, int level, int points) {
		PPCache.SetInt(ppLevelPoints(world, level), points);
		hasStateChange = true;
	}
	#endregion
	
	#region facebook Cache
	public static string getFBInvitesJson() {
		return PPCache.GetString(ppFBInvites,"[]");
	}
	public static void setFBInvitesJson(string h) {
		PPCache.SetString(ppFBInvites, h);
	}
	#endregion
	
	#region Race Time
	// Retorna o tempo da fase Mundo/Fase
	private static string ppLevelTime(int world, int level) {
		return Utils.hash("tW"+world+"L"+level);
	}
	
	// Retorna o tempo da fase Mundo/Fase
	public static int getLevelTime(int world, int level) {
		return PPCache.GetInt(ppLevelTime(world, level), 0);
	}
	
	// Define o tempo da fase Mundo/Fase
	public static void setLevelTime(int world, int level, int time) {
		PPCache.SetInt(ppLevelTime(world, level), time);
		hasStateChange = true;
	}
	#endregion
	
	#region Race Stars
	// Retorna as estrelas da War
	private static string ppLevelStars(int world, int level) {
		return Utils.hash("sW"+world+"L"+level);
	}
	
	// Retorna as estrelas da fase no Mundo/Fase
	public static int getLevelStars(int world, int level) {
		return PPCache.GetInt(ppLevelStars(world, level), 0);
	}
	
	// Define as estrelas da Fase no Mundo/Fase
	public static void setLevelStars(int world, int level, int stars) {
		PPCache.SetInt(ppLevelStars(world, level), stars);
		hasStateChange = true;
	}
	#endregion
	
	#region Race World and Level
	// Retorna o level actual
	private static string ppCurrentLevel(int world) {
		return Utils.hash("cLW"+world);
	}
	
	// Retorna o valor do level actual
	public static int getCurrentLevel(int world) {
		return PPCache.GetInt(ppCurrentLevel(world), 1);
	}
 	
	// Unlock de other levels
	public static int unlockNextLevel(int world, int level) {
		int currLevel = getCurrentLevel(world);
		// Se ainda nao passou de todos os levels
		if(currLevel < TOTAL_LEVEL) {
			// Se o level que se passou for o mais alto
			if(currLevel == level) {
				// Unlock Next Level
				setCurrentLevel(world, ++currLevel);
				return currLevel;
			} else {
				return level++;
			}
		} else {
			// Passando o ultimo level do mundo
			if(level == TOTAL_LEVEL) {
				// Desbloqueia Proximo Mundo
				setCurrentLevel(world, currLevel + 1);
				
				// Anima A unlocked Worlds & Set next Necessary boll
				if(!isWorldUnlocked(world+1)) {
					// The animation is queued only for a world that was not already unlocked.
					TransitionMenu.AnimateUnlockedWorld = (world+1);
				}
				setWorldUnlocked(world+1, true);
				
				// Desative Udapte transitionMenu
				TransitionMenu.AnimateUnlockedLevel = false;
				
				return -(world+1);
			} else {
				return level;
			}
		}
	}
	
	// Define o level actual
	public static void setCurrentLevel(int world, int level) {
		PPCache.SetInt(ppCurrentLevel(world), level);
		hasStateChange = true;
	}

	#endregion
	
	#region Extra Money
    public enum WhichExtraMoney
    {
		platformLogin = 0,
		facebookLogin = 1
    }
	
	/// <summary>
	/// The key uses the enum member's name, so renaming a member loses the stored flag.
	/// </summary>
	private static string ppExtraMoney(WhichExtraMoney which) {
		return Utils.hash("eM" + which.ToString());
	}
	
	public static bool hasGotExtraMoney(WhichExtraMoney which) {
		// The flag is stored as 1/0. Any value other than 1 reads as false.
		return (PPCache.GetInt(ppExtraMoney(which), (0)) == 1) ? true : false;
	}
	
	// Define se o extra money ja foi recebido
	public static void setExtraMoney(WhichExtraMoney which, bool unlocked) {
		PPCache.SetInt(ppExtraMoney(which), (unlocked ? 1 : 0));
		hasStateChange = true;
	}
	#endregion
	
	#region Races World
	// Retorna se o mundo esta desbloqueado
	private static string ppWorldUnlocked(int world) {
		return Utils.hash("cW" + world);
	}
	
	// Retorna se o mundo esta desbloqueado
	public static bool isWorldUnlocked(int world) {
		return PPCache.GetBool(ppWorldUnlocked(world), false);
	}
	
	// Define se o mundo esta desbloqueado
	public static void setWorldUnlocked(int world, bool unlocked) {
		// Every unlock, and every relock, reinitialises the shop slots.
		PPCache.SetBool(ppWorldUnlocked(world), unlocked);
		
		// Init Slot Cars
		ShopManager.InitSlots();
		
		hasStateChange = true;
	}
	#endregion
	
	#region PowerUps
	// Retorna a quantidade de items de um Slot
	private static string ppPowerUpCount(int slot) {
		return Utils.hash("pS"+slot);
	}
	
	// Retorna a quantidade de items de um Slot
	public static int getPowerUpCount(int slot) {
		return PPCache.GetInt(ppPowerUpCount(slot), 0);
	}
	
	// Define A quantidade de items do Slot
	public static void setPowerUpCount(int slot, int count) {
		PPCache.SetInt(ppPowerUpCount(slot), count);
		hasStateChange = true;
		
		// Tira o PowerUp se tiver o count 0 ou Menos
		if(count <= 0 && getPowerUpType(slot) != IPowerUp.powerUpType.none) {
			setPowerUpType(slot, IPowerUp.powerUpType.none);
		}
	}
	
	// Type de PowerUp no Slot
	private static string ppPowerUpType(int slot) {
		return Utils.hash("pT"+slot);
	}
	
	// Retorna o type do item presente no Slot
	public static IPowerUp.powerUpType getPowerUpType(int slot) {
		// A slot that was never written reads as -1 cast to the enum.
		return (IPowerUp.powerUpType) PPCache.GetInt(ppPowerUpType(slot), (-1));
	}
	
	// Define o type do item no Slot
	public static void setPowerUpType(int slot, IPowerUp.powerUpType type) {
		PPCache.SetInt(ppPowerUpType(slot), (int) type);
		hasStateChange = true;
		
		// Tira o PowerUp se tiver o count 0 ou Menos
		if(type == IPowerUp.powerUpType.none && getPowerUpCount(slot) > 0) {
			setPowerUpCount(slot, 0);
		}
	}
	#endregion
	
	#region Car Owned / Build / Sell / Gift / ect
	/*** Actions ***/
	private static string ppCarOwned(int car) {
		return Utils.hash("cO" + car);
	}
	public static bool isCarOwned(int car) {
		return PPCache.GetBool(ppCarOwned(car), false);
	}
	public static void setCarOwned(int car, bool owned, bool checkAchievements = true) {
		PPCache.SetBool(ppCarOwned(car), owned);
		
		// Achi
		if(owned && checkAchievements)
			AchievementManager.CarAcquired();
		
		hasStateChange = true;
	}
	#endregion
	
	#region Car Overvolt
	private static string ppCarOvervolt(int car)
	{
		return Utils.hash("cOver" + car);
	}

	public static string GetCarOvervolt(int car)
	{
		return PPCache.GetString(ppCarOvervolt(car), "000");
	}
	
	public static void SetCarOvervolt(int car, string over)
	{
		PPCache.SetString(ppCarOvervolt(car), over);
	}
	#endregion
	
	#region Car Custumization
	private static string ppCarCustomization(int car) {
		return Utils.hash("cK"+car);
	}
	
	// Retorna os dados do texture usado no carro
	public static string getCarCustomization(int car) {
		return PPCache.GetString(ppCarCustomization(car), string.Empty);
	}
	
	// Define os dados do texture usado no carro
	public static void setCarCustomization(int car, string hash) {
		PPCache.SetString(ppCarCustomization(car), hash);
	}
	
	// Retorna o texture apropriado
	public static Texture getCarCustomTexture(int carid) {
		string hash = getCarCustomization(carid);
		
		// Returns null when the car has no customization or the cloud list lacks that hash.
		if(!string.IsNullOrEmpty(hash)) {
			OrderedDictionary dic = Cloud.Instance.getCars(carid);
			if(dic != null && dic.Contains(hash)) {
				return ((CloudCar)dic[hash]).getTexture();
			}
		}
		
		return null;
	}

	#endregion
	
	#region Race Player/Car
	// Retorna os dados deste usuario como um RacePlayer
	public static RacePlayer GetRacePlayer(bool multiPlayer = false)
	{
		// Power Up Slots
		RacePlayer.PowerUpSlot[] powerups = new RacePlayer.PowerUpSlot[3];
		for (int i=0; i<3; i++) {
			powerups[i] = new RacePlayer.PowerUpSlot();
			powerups[i].num = -1;
			powerups[i].powerup = null;
			
			// Se o mundo estiver desbloqueado
			if (isWorldUnlocked(i + 1))
			{
				// Se o powerup estiver desbloqueado
				powerups[i].num = 0;
				
				// Se for Multiplayer e o type desse power Up nao estiver Liberado
				if(multiPlayer && !IPowerUp.MPPowerUps.Contains(getPowerUpType(i)))
					continue;
				
				// Setup Power ups
				powerups[i] = new RacePlayer.PowerUpSlot();
				powerups[i].num = getPowerUpCount(i);
				if (powerups[i].num > 0)
				{
					powerups[i].powerup = IPowerUp.GetPowerUpById(getPowerUpType(i));
					// se nao existir um powerup com este id...
					if (powerups[i].powerup == null)
					{
						// limpar esse slot para evitar excessoes futuras...
						setPowerUpCount(i, 0);
						powerups[i].num = 0;
					}
				}
			}
			
		}

		RacePlayer rp = new RacePlayer();
		rp.isMultiPlayer = multiPlayer;
		rp.isBot = false;
		rp.carPrefabId = getCurrentCar();
		rp.InitTextureFromUser();
		rp.powerUps = powerups;
		rp.Overvolt = ShopManager.GetCarById(rp.carPrefabId).Overvolt;

		return rp;
	}

	// Car Selceted
	public static int getCurrentCar() {
		return PPCache.GetInt(ppCurrentCar, 100);
	}
	
	// Define o Car Selecionado
	public static void setCurrentCar(int car) {
		// This also makes the shop panel open on this car.
		PPCache.SetInt(ppCurrentCar, car);
		hasStateChange = true;
		
		// Define o carID de InicializaÁ„o no ShopSolt
		PanelShopManager.startCarId = car;
	}
	
	// Return the current car shop payload
	public static CarShop CurrentCarShop {
		get {
            return ShopManager.Cars[ShopManager.GetCarIndexFromId(getCurrentCar())];
		}
	}
	#endregion
	
	#region User Money / Actions
	// Retorna o dinehiro falso do user
	public static int getUserFakeMoney() {
		// The plain-text copy defaults to the real balance. A stored value that is not numeric
		// makes Int32.Parse throw.
		return Int32.Parse(PPCache.GetString(ppUserFakeMoney,getUserMoney().ToString()));
	}
	
	// Redefine o dinehiro falso do user
	public static void setUserFakeMoney(int money) {
		PPCache.SetString(ppUserFakeMoney, money.ToString());
	}
	
	// Retorna o dinehiro do user
	public static int getUserMoney() {
		// The real balance is stored encrypted with moneySeed. A missing key yields defaultMoney
		// (1500).
		return Int32.Parse(Utils.hexDecrypt(PPCache.GetString(ppUserMoney,Utils.hexEncrypt(defaultMoney, moneySeed)), moneySeed));
	}
	
	// Redefine o dinehiro do user
	public static void setUserMoney(int money, bool triggerEvent = true) {
		// Set fake money
		setUserFakeMoney(money);
		
		// Set o actual valor
		bool oldMoneyIsDifferent = (getUserMoney() != money);
		PPCache.SetString(ppUserMoney, Utils.hexEncrypt(money, moneySeed));
		hasStateChange = true;

        // trigger money change events
        if (triggerEvent && oldMoneyIsDifferent && OnMoneyChange != null)
            OnMoneyChange(money);
	}
	
	// Adiciona money to user balance
	public static void addUserMoney(int money) {
		// Prepara o novo saldo
		int newSaldo = (getUserMoney()+money);
		
		// Validate o Saldo
		if(newSaldo < 0) {
			newSaldo = 0;
		}
		
		// Adiciona money to user balance
		setUserMoney(newSaldo);
	}
	#endregion
	
	#region Platform & Social
	// Verifica a sessao Atual do Usuari -(Platform)
	public static bool isPlatformLogged() {
		// The stored flag alone is not enough. Google Play Games must also report an authenticated
		// session.
		bool session = PPCache.GetBool(ppPlatformLogin, false);
		return (session && GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated());
	}
	
	// Define se esta em uma Session de Play
	public static void setPlatformLogin(bool session) {
		PPCache.SetBool(ppPlatformLogin, session);
	}
	
	// Verifica a sessao Atual do Usuari -(Social)
	public static bool getSocialLogged() {
		return PPCache.GetBool(ppSocialLogged, false);
	}
	
	// Define se esta em uma Session de Play
	public static void setSocialLogged(bool state) {
		PPCache.SetBool(ppSocialLogged, state);
	}
	#endregion
	
	#region MULTIPLAYER Ranking
	public static int getUserRankScore() {
		return PPCache.GetInt(ppUserRankScore,0);
	}
	public static void setUserRankScore(int pt) {
		PPCache.SetInt(ppUserRankScore, pt);
	}
	
	public static int getUserRankPosition() {
		return PPCache.GetInt(ppUserRankPosition,0);
	}
	public static void setUserRankPosition(int pos) {
		PPCache.SetInt(ppUserRankPosition, pos);
        if (OnRankingChange != null)
            OnRankingChange();
	}
	#endregion
	
	#region MULTIPLAYER Achievement 
	
	public static int getAchievementNotification() {
		return PPCache.GetInt(ppAchievementsNotification,0);
	}
	
	public static void resetAchievementNotification() {
		PPCache.SetInt(ppAchievementsNotification,0);
	}
	
	public static void IncrementAchievementNotification(string key) {
		PPCache.SetInt(ppAchievementsNotification,(getAchievementNotification()+1));
        if (OnAchievement != null)
            OnAchievement(key);
	}
	#endregion
	
	#region MULTIPLAYER Disable Notification
	
	public static bool hasDisabledNotification() {
		return PPCache.GetBool(ppDisabledNotification,false);
	}
	
	public static void setDisabledNotification(bool value) {
		PPCache.SetBool(ppDisabledNotification,value);
	}
	
	#endregion
	
	#region Car Sharing helpers
	
	// Retorna a Lista de Cars on sharingar Pending
	private static string getCarSharing() {
		return PPCache.GetString(ppCarSharing, string.Empty);
	}
	
	// Retorna o ID do proximo a ser compartilhado
	public static string nextCarSharing() {
		string[] shares = getCarSharing().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		if(shares.Length == 0) {
			return null;
		} else {
			// Dont delete for Perma Sharing
			return shares[0];
		}
	}
	
	// Add new car to Sharing Lsit
	public static void addCarSharing(string value) {
		string old = getCarSharing();
		
		string newlist = Utils.StringAddCSVValue(getCarSharing(), value, ';');
		D.W("addCarSharing: "+old+" --> "+newlist);
		
		PPCache.SetString(ppCarSharing, newlist);
	}
	
	// Remove a car from the Sharing List
	public static void delCarSharing(string value) {
		string old = getCarSharing();
		
		string newlist = Utils.StringDelCSVValue(getCarSharing(), value, ';');
		D.W("delCarSharing: "+old+" --> "+newlist);
		
		PPCache.SetString(ppCarSharing, newlist);
	}
	#endregion
	
	// Exporta os dados do User
	public static string exportData() {
		SetUserVersion(GetUserVersion()+1);
		
		Dictionary<string, object> d = new Dictionary<string, object>();
		
		// Export Achievements
		foreach(KeyValuePair<string, Achievement> pair in AchievementManager.Achievements)
		{
			d.Add(AchievementManager.ppAchievement(pair.Key),AchievementManager.isAchievementUnlocked(pair.Key));
		}
		
		for (int i=0; i<ShopManager.Cars.Count; i++) {
			d.Add(ppCarOwned(ShopManager.Cars[i].id),(isCarOwned(ShopManager.Cars[i].id)));
			d.Add(ppCarOvervolt(ShopManager.Cars[i].id),ShopManager.Cars[i].Overvolt.GetOvervoltStringFormat());
		}
		
		// Save Slots
		for(int i=0; i<3; i++) {
			d.Add(ppPowerUpCount(i),getPowerUpCount(i));
			d.Add(ppPowerUpType(i),(int)getPowerUpType(i));
		}
		
		// Save worlds and Levels Info
		for(int w=1; w<=3; w++) {
			d.Add(ppWorldUnlocked(w),isWorldUnlocked(w));
			d.Add(ppCurrentLevel(w),getCurrentLevel(w));
			
			for(int l=1; l<=TOTAL_LEVEL; l++) {
				d.Add(ppLevelPoints(w, l),getLevelPoints(w, l));
				d.Add(ppLevelStars(w, l),getLevelStars(w, l));
				d.Add(ppLevelTime(w, l),getLevelTime(w, l));
			}
		}
		
		// Cars Actions
		d.Add(ppCurrentCar,getCurrentCar());
		
		// Audio / Camera
		d.Add(ppRaceCamera,getRaceCamera());
		// Read without checkAudio so the stored volumes are exported even while audio is off.
		d.Add(ppSFXVolume,GetSFXVolume());
		d.Add(ppMusicVolume,GetMusicVolume());
		d.Add(ppAudio,isAudioEnabled());
		
		// UserData
		d.Add(ppUserId,getUserId());
		d.Add(ppUserHash,GetUserHash());
		d.Add(ppUserMoney,Utils.hexEncrypt(getUserMoney(), moneySeed));
		d.Add(ppUserName,getUserName());
		d.Add(ppUserVersion,GetUserVersion());
		d.Add(ppLoginId,GetLoginId());
		d.Add(ppUserEmail,getEmail());
		d.Add(ppExtraMoney(WhichExtraMoney.facebookLogin),hasGotExtraMoney(WhichExtraMoney.facebookLogin));
		d.Add(ppExtraMoney(WhichExtraMoney.platformLogin),hasGotExtraMoney(WhichExtraMoney.platformLogin));
		
		d.Add(ppSlotLevel,getSlotLevel());

		
		// Reset State Change
		hasStateChange = false;
		
		// Return JSON result
		return Json.Serialize(d);
	}
	
	// Importa os dados do User - (JSON STRING);
	public static void importData(string json) {
		// Se nao existir nada, ativar o hasStateChange.
		if(string.IsNullOrEmpty(json)) {
			// Ignore
			hasStateChange = true;
			return ;
		}
		
		Dictionary<string, object> d = (Dictionary<string, object>) Json.Deserialize(json);
		// Import Achievements
		foreach(KeyValuePair<string, Achievement> pair in AchievementManager.Achievements) {
			AchievementManager.setAchievementUnlocked(pair.Key, Convert.ToBoolean(d[AchievementManager.ppAchievement(pair.Key)]),true);
		}
		
		// Restore PowerUPS
		for(int i=0; i<3; i++) {
			setPowerUpCount(i, Convert.ToInt32(d[ppPowerUpCount(i)]));
			setPowerUpType(i, (IPowerUp.powerUpType)Convert.ToInt32(d[ppPowerUpType(i)]));
		}
		
		// Import worlds and Levels Info
		for(int w=1; w<=3; w++) {
			setWorldUnlocked(w, Convert.ToBoolean(d[ppWorldUnlocked(w)]));
			setCurrentLevel(w, Convert.ToInt32(d[ppCurrentLevel(w)]));
			
			for(int l=1; l<=TOTAL_LEVEL; l++) {
				setLevelPoints(w, l, Convert.ToInt32(d[ppLevelPoints(w, l)]));
				setLevelStars(w, l, Convert.ToInt32(d[ppLevelStars(w, l)]));
				setLevelTime(w, l, Convert.ToInt32(d[ppLevelTime(w, l)]));
			}
		}

		// Restore Cars only Virtuals - not premium
		foreach(CarShop pair in ShopManager.Cars) {
			int i = ShopManager.GetCarIndexFromId(pair.id);
			if(ShopManager.Cars[i].typeBuy == CarShop.CarBuyType.VIRTUAL || ShopManager.Cars[i].isPrize) {
				if(d.ContainsKey(ppCarOwned(pair.id))) {
					D.L("Check Car "+pair+" - "+Convert.ToBoolean(d[ppCarOwned(pair.id)]), LogType.Log);
					setCarOwned(pair.id, Convert.ToBoolean(d[ppCarOwned(pair.id)]),true);
					// This reads the overvolt key with the indexer, so a payload that has the
					// owned key but lacks the overvolt key throws.
					SetCarOvervolt(pair.id, d[ppCarOvervolt(pair.id)].ToString());
				} else {
					if(ShopManager.Cars[i].isPrize) {
						int plevel = 0;
						foreach(KeyValuePair<int,Dictionary<int, int>> car in Client.unlockCarsLevel) {
							plevel = car.Key;
							if(car.Value.ContainsValue(pair.id)) {
								D.L("Check prize car "+i+" - "+plevel+" "+getCurrentLevel(plevel)+" "+car.Key, LogType.Log);
								if(isWorldUnlocked(plevel) && getCurrentLevel(plevel) > pair.level) {
									D.L("ABILITO "+i+" - "+pair, LogType.Log);
									setCarOwned(pair.id, true,true);
									SetCarOvervolt(pair.id, d.ContainsKey(ppCarOvervolt(pair.id)) ? d[ppCarOvervolt(pair.id)].ToString() : "000");
								}
							}
						}
					}
				}
			}
		}
		
		setCurrentCar(100);
		
		// Audio / Camera
		setRaceCamera(Convert.ToInt32(d[ppRaceCamera]));
		

		// UserData
		setUserId(Convert.ToInt32(d[ppUserId]));
		setUserHash(d[ppUserHash].ToString());
		setLoginId(Convert.ToString(d[ppLoginId]));
		setEmail(Convert.ToString(d[ppUserEmail]));
		setUserMoney(Convert.ToInt32(Utils.hexDecrypt(Convert.ToString(d[ppUserMoney]), moneySeed)));
		setUserName(Convert.ToString(d[ppUserName]));
		SetUserVersion(Convert.ToInt32(d[ppUserVersion]));
		setAudioEnabled(Convert.ToBoolean(d[ppAudio]));
		SetSFXVolume(Utils.GetFloat(d[ppSFXVolume]));
		SetMusicVolume(Utils.GetFloat(d[ppMusicVolume]));
		setExtraMoney(WhichExtraMoney.facebookLogin, Convert.ToBoolean(d[ppExtraMoney(WhichExtraMoney.facebookLogin)]));
		setExtraMoney(WhichExtraMoney.platformLogin, Convert.ToBoolean(d[ppExtraMoney(WhichExtraMoney.platformLogin)]));
		
		setSlotLevel(Convert.ToInt32(d[ppSlotLevel]));

		// The setters above all raise hasStateChange, so it is cleared last. That way the imported
		// state is not treated as a local change.
		hasStateChange = false;
	}

	#region Platform Login so a gente conhece :D
	public static bool IsLogged()
	{
		// Requires a stored login id, the stored platform flag and live Google Play Games
		// authentication.
		if (string.IsNullOrEmpty(User.GetLoginId())
	        || !User.isPlatformLogged()
	        ||!GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
	    {
	        return false;
	    }
	    else
	    {
	        return true;
	    }
	}

    /// <summary>
    /// When not logged in, this returns true as soon as the fetch starts, and callback runs inside
    /// the fetch before the 250 login bonus. When already logged in, callback is never called.
    /// </summary>
    public static bool Login(Action callback, Action errorCallback = null)
	{
		if (!User.IsLogged())
		{
			Cloud.Instance.getUserInfo(delegate() {
				if (callback != null)
				{
					callback();
				}
				
				// The flag limits the login bonus to once per stored profile. deleteLocalData
				// clears it.
				if(!User.hasGotExtraMoney(User.WhichExtraMoney.platformLogin)) {
					User.addUserMoney(250);
					User.setExtraMoney(User.WhichExtraMoney.platformLogin, true);
				}
				
				// Refer Install
				DistimoIP.Instance.logUserRegistered();
				
				// Flurry, user logon;
				FlurryEvents.Instance.LiveLogin();
                
                // Facebook & Gplus achievement earned
                if (SocialManager.isLogged())
                {
                    AchievementManager.FacebookAndPlatformLogin();
                }
			}, errorCallback);
			return true;
		}
		return User.IsLogged();
	}

    public static void Logout()
    {
        Cloud.Instance.logout();
    }
	#endregion
	#region Texture File Manager
	
	public static Texture2D GetUserDefaultTextureImage() {
		// Loaded once and cached after the first call.
		if(defaultTextureImage == null) {
			defaultTextureImage = (Texture2D) Resources.Load("Textures/default-icon-multiplayer");
		}
		return defaultTextureImage;
	}
	
	#endregion
	
	#region Gift Bag -------------
	/// <summary>
	/// The count of unlocked worlds among 1 to 3. The slots used are 0 to count-1, which assumes
	/// worlds unlock in order.
	/// </summary>
	public static int GetUserSlotAvailable() {
		int slots = 0;
		
		// Se o mundo estiver desbloqueado
		for (int i=1; i<=3; i++) {
			if (isWorldUnlocked(i))
				slots++;
		}
		
		return slots;
	}
	
	// Procura no Array se ja existe algum PowerUP desse type te
	public static int SearchSlotType(IPowerUp.powerUpType type) {
		int i = -1;
		
		// This loop does not stop at the first match, so the last matching slot is returned.
		for (int pos=0; pos<GetUserSlotAvailable(); pos++) {
            if (getPowerUpType(pos) == type)
                i = pos;
		}
		return i;
	}
	
	// Retorna um slot vazio e suft non existir retorna possition -1
	public static int GetFirtsEmptySlot() {
		for (int pos=0; pos<GetUserSlotAvailable(); pos++) {
			if (getPowerUpType(pos) == IPowerUp.powerUpType.none)
				return pos;
		}
		return -1;
	}
	
	public static IPowerUp.powerUpType ElaboratePowerUp() {
		List<IPowerUp.powerUpType> PUs = new List<IPowerUp.powerUpType>();
		
		for (int pos=0; pos<GetUserSlotAvailable(); pos++) {
			if (getPowerUpType(pos) != IPowerUp.powerUpType.none)
				PUs.Add(getPowerUpType(pos));
		}
		
		// When every available slot is filled, a held type is chosen so the gift can stack.
		// Otherwise a random value 0 to 3 is cast to the enum, because the int overload of
		// Random.Range excludes its max.
		if (PUs.Count > 0 && PUs.Count == GetUserSlotAvailable()) {
			int rndPU = UnityEngine.Random.Range(0, PUs.Count);
			return PUs[rndPU];
		} else {
			int rndnew = UnityEngine.Random.Range(0, 4);
			return (IPowerUp.powerUpType) rndnew;
		}
	}
	
	public static CarShop ElaborateCarGift () {
		List<CarShop> cars = new List<CarShop>();
		int lastWorld = GetLastWorld();
		
		for (int pos=0; pos<ShopManager.Cars.Count; pos++) {
            if (ShopManager.Cars[pos].carLevel == lastWorld && ShopManager.Cars[pos].typeBuy == CarShop.CarBuyType.VIRTUAL && ShopManager.Cars[pos].typeBuy != CarShop.CarBuyType.HIDDEN && !ShopManager.Cars[pos].isPrize)
                cars.Add(ShopManager.Cars[pos]);
		}
		
		// With no eligible car, Range(0,0) returns 0 and cars[0] throws. The last world must
		// therefore have at least one virtual, non-prize car.
		int rnd = UnityEngine.Random.Range(0, cars.Count);
		return cars[rnd];
	}

	/// <summary>
	/// If no slot holds the type and none is empty, the gift is dropped. With the default count 0,
	/// setPowerUpCount clears the type just written.
	/// </summary>
	public static void AssignPowerUp(IPowerUp.powerUpType type, int count = 0) {
		int slot = SearchSlotType(type);
		if (slot != -1)
		{
			setPowerUpCount(slot, getPowerUpCount(slot)+count);
		} else {
			int posEmpt = GetFirtsEmptySlot();
			if (posEmpt != -1)
			{
				setPowerUpType(posEmpt, type);
				setPowerUpCount(posEmpt, count);
			}
		}
	}
	
	public static void AssignGiftBag(Gift g) {
		switch (g.type) {
		case GiftBagType.Powerup:	/*PowerUP Bag*/	AssignPowerUp(g.Power.type, g.Power.Qnt); break;
		case GiftBagType.Car:		/*Car Bag*/
			// An already-owned virtual car is refunded at its price. Any other car is marked owned
			// again, which also re-runs the acquisition achievement check.
			if (User.isCarOwned(g.Car.id) && g.Car.typeBuy == CarShop.CarBuyType.VIRTUAL) {
				User.addUserMoney((int)g.Car.price);
			} else {
				User.setCarOwned(g.Car.id, true,true);
				// The shop is refreshed only when the menu scene is active.
				if (ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu)
					SceneSingleton<ShopManager>.Instance.RefreshShop();
			}
			break;
		}
	}
	#endregion
	
	#region Save Game Editor
	private static string SaveGame = null;
	
	public static string getSavedGame() {
		return PPCache.GetString(SaveGame, string.Empty);
	}
	
	public static void SetSaveGame(string str) {
		PPCache.SetString (SaveGame, str);
	}
	#endregion
	
	#region Tutorial Circuit
	private static string ppTutorialTexture; //Controla se o tutorial do textura ja aparece
	
	public static bool getTutorialTexture() {
		return PPCache.GetBool(ppTutorialTexture, false);
	}
	public static void setTutorialTexture(bool v) {
		PPCache.SetBool(ppTutorialTexture, v);
	}
	#endregion
	
	#region Controle para L e n H
	private static string ppLastLaunchDate;
	
	private static void UpdateLastLaunch() {
		// The previous launch time is read before it is overwritten. On a first run the default is
		// now, so DaysFromLastLaunch is 0. Both the read and the write use the invariant culture
		// so the stored string parses under any locale.
		LastLaunchDate = DateTime.Parse(PPCache.GetString(ppLastLaunchDate, DateTime.Now.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		PPCache.SetString(ppLastLaunchDate, DateTime.Now.ToString(CultureInfo.InvariantCulture));
	}
	
	public static DateTime LastLaunchDate { get; set; }
	
	public static TimeSpan TimeFromLastLaunch { 
		get {
			return DateTime.Now - LastLaunchDate;
		}
	}
	
	public static int DaysFromLastLaunch {
		get {
			// Compares calendar dates, not elapsed time. A launch at 23:50 followed by one at
			// 00:10 counts as 1 day.
			return (DateTime.Now.Date - LastLaunchDate.Date).Days;
		}
	}
	#endregion
	
	#region web site carros
	/// <summary>
	/// Builds one bit per ShopManager.CodeCars entry, in enumeration order, and pads to at least 48
	/// bits. Each 8 bits become two lowercase hex chars, and byte pairs are joined with '-'. With
	/// up to 48 entries the result looks like "80ff-0000-0001". A bit count that is not a multiple
	/// of 8, or an odd byte count, makes Substring or hashed[i+1] throw.
	/// </summary>
	public static string getWebSiteHashCode() {
		int numisowned = 0;
		string _return = string.Empty;
		
		foreach (KeyValuePair<int, int> code in ShopManager.CodeCars)
			_return += ((User.isCarOwned(code.Value)) ? "1" : "0");
		
		
		numisowned = _return.Length;
		
		for (; numisowned<48; numisowned++) _return += "0";
		
		List<string> hashed = new List<string>();
		for (numisowned = 0; numisowned < _return.Length; numisowned+=8) {
			byte base10 = Convert.ToByte(Convert.ToInt32(_return.Substring(numisowned, 8), 2));
			hashed.Add(base10.ToString("X2").ToLower());
		}
		
		List<string> retHashed = new List<string>();
		for (numisowned=0; numisowned < hashed.Count; numisowned+=2) {
			retHashed.Add(hashed[numisowned] + hashed[numisowned+1]);
		}
		return String.Join("-", retHashed.ToArray());
	}
	#endregion
	
	#region Multiplayer Difficulty
	public static int getDifficultyMultiplier (MultiplayerDifficulty diff) {
		// Example: carLevel 1 gives 3+(3-1)=5, so Easy 3, Medium 4, Hard 5. carLevel 3 gives 3, so
		// Easy 1, Medium 2, Hard 3. Unlisted values fall to Easy.
		int calcNum = DEFAULT_MULTI_MULTIPLIER + (RACE_CARS_NUM - CurrentCarShop.carLevel);
		switch (diff) {
		case MultiplayerDifficulty.Easy:
		default:
			return (calcNum - EASY_WORLD_MULTIPLIER);
		case MultiplayerDifficulty.Medium:
			return (calcNum - MEDIUM_WORLD_MULTIPLIER);
		case MultiplayerDifficulty.Hard:
			return (calcNum - HARD_WORLD_MULTIPLIER);
		}
	}
	#endregion
	#region Check if Player has played at least one Multiplayer
	private static string ppNumMPPlayed;
	
    public static int getNumMPPlayed() {
		return PPCache.GetInt(ppNumMPPlayed, 0);
	}
	public static void setNumMPPlayed(int num) {
		PPCache.SetInt(ppNumMPPlayed, num);
	}
	public static void IncrementNumMPPlayed() {
		int num = getNumMPPlayed();
		setNumMPPlayed(++num);
	}
	#endregion
	#region Get Last World Unlocked
	/// <summary>
	/// The highest unlocked world, checked from 3 down to 1. Returns 1 when none is unlocked.
	/// </summary>
	public static int GetLastWorld() {
		for (int pos=3; pos>0; pos--) {
			if (isWorldUnlocked(pos))
				return pos;
		}
		return 1;
	}
	#endregion
}
