/*
 * Shows one notification at a time from a first-in, first-out queue: plain toasts, achievement
 * cards (normal or shop variant) and level-lock notices. The public Show methods enqueue a
 * Notification and call showNext when nothing is on screen. showNext dequeues the next item,
 * raises onNotificationDisplay and hands the item to the create or show method for its type, which
 * switches on the matching widget and fades the panel in. Update calls NotificationForceClose once
 * the deadline passes, and that fades the panel out. Unless asked to wait, the fade's finish
 * callback NotificationDisappeared raises onNotificationHide and calls showNext again. The
 * toastVisible flag gates every display path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NotificationPanel : FinderBaseClass
{
	public enum NotificationType { Toast, Achievement, AchievementForShop, LevelLockNotification }
	bool initialized;
	bool toastVisible;
	/// <summary>
	/// Holds notifications that are waiting; the one on screen has already been dequeued and is
	/// kept in CurrentNotification.
	/// </summary>
	Queue<Notification> queue = new Queue<Notification>();
	public event System.Action<NotificationType, int> onNotificationDisplay;
	public event System.Action<int> onNotificationHide;
	UILabel _textToast;
	UIWidget _toastWidget;
	UIWidget _levelLockNotification;

	UIWidget _achivementWidget, _achivementForShopWidget;
	UILabel _achievementPoint;
	UISprite _achievementPrize;
	UISprite _achievementPrizeSub;
	UISprite _achievementPrizeCount;
	UILabel _achievementPrizeCountNum;

	UIPanel _panel;

	/// <summary>
	/// A value of -1 means no auto-close is pending. Otherwise it holds Time.time + timeToShow + 1;
	/// a 2 second achievement shown at time 10 gives 13, and Update closes it on the first frame
	/// after 13.
	/// </summary>
	private float nextTimeForceClose = -1;
	private static NotificationPanel _instance = null;
	/// <summary>
	/// Lazily instantiates the prefab under the first UICamera found. Awake on the new object
	/// already assigns _instance, and this getter assigns the same component again.
	/// </summary>
	public static NotificationPanel Instance
    {
        get
        {
			if (_instance == null)
			{
				UICamera uiCamera = GameObject.FindObjectOfType<UICamera>();
				var g = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/NotificationPanel"));
				g.transform.parent = uiCamera.transform;
				g.transform.localPosition = Vector3.zero;
				g.transform.localScale = Vector3.one;
				
				_instance = g.GetComponent<NotificationPanel>();
			}

            return _instance;
        }
    }
	public bool isVisible{
		get{return toastVisible;}
	}

	

	/// <summary>
	/// Carries either toast text or an achievement; the achievement getters read through
	/// Achievement and assume it is set.
	/// </summary>
	protected class Notification{
		protected float timeToShow;
		public Notification(){}
		public Notification(string textToast, float timeToShow = 1)
		{
			this.textToast = textToast;
			this.timeToShow = timeToShow;
		}
		public Notification(IP.Achievement a, float timeToShow = 3, bool achForShop = false){
			Achievement = a;
			this.timeToShow = timeToShow;
			this.achForShop = achForShop;
		}
		string textToast;
		public string TextToast{get{return textToast;}}
		public string TitleAchievement{get{return Achievement.Title;}}
		public string DescriptionAchievement{get{return Achievement.Description;}}
		public string ImageAchievement{get{return Achievement.Image;}}
		public float TimeToShow{get{return timeToShow;} protected set{timeToShow = value;}}
		public int PointsAchievement{get{return Achievement.Points;}}
		public string PrizeAchievement{get{return AchievementManager.GetAchievementTypePrize(Achievement);}}
		public int QntPrizeAchievement{get{return Achievement.Powerup;}}
		public bool achForShop{get;private set;}
		public IP.Achievement Achievement{get;private set;}

		/// <summary>
		/// Non-empty toast text wins, so an item with both text and an achievement shows as a
		/// toast. An item with neither also falls back to Toast.
		/// </summary>
		public virtual NotificationType GetTypeNot()
		{
			if (isToast() || Achievement == null) return NotificationType.Toast;
			else if (achForShop) return NotificationType.AchievementForShop;
			else return NotificationType.Achievement;
		}
		public bool isToast()
		{
			if (!string.IsNullOrEmpty(TextToast))
				return true;
			else
				return false;
		}
		public bool isAchievement()
		{
			if (!string.IsNullOrEmpty(TitleAchievement) && !string.IsNullOrEmpty(DescriptionAchievement) &&
			    !string.IsNullOrEmpty(ImageAchievement))
				return true;
			else
				return false;
		}
	}

	/// <summary>
	/// Sets neither text nor achievement, so it overrides GetTypeNot to route showNext to
	/// showLevelLockNotification.
	/// </summary>
	protected class LevelLockNotification : Notification{
		public LevelLockNotification(int world, int level, float t){World = world;Level = level; TimeToShow = t;}
		public int World{get;private set;}
		public int Level{get;private set;}
		public override NotificationType GetTypeNot (){
			return NotificationType.LevelLockNotification;
		}
	}

	
	private Notification CurrentNotification{get;set;}
	/// <summary>
	/// Registers itself as the singleton and drops anything queued on a previous object.
	/// </summary>
	void Awake()
	{
		_instance = this;
		queue.Clear();
	}

	/// <summary>
	/// Caches widget references once. The display methods call Start directly when a Show call
	/// arrives before Unity has run it.
	/// </summary>
	protected virtual void Start()
	{
		if (!initialized)
		{
			_textToast = getLabel("ToastNotification/Background/Text");
			_toastWidget = getWidget("ToastNotification");
			_levelLockNotification = getWidget("LevelLockNotification");

			_achievementPoint = getLabel("Achievement/BackIcon/Points");
			_achievementPrize = getSprite("Achievement/BackIcon/Prize");
			_achievementPrizeSub = getSprite("Achievement/BackIcon/Prize/SubPrize");
			_achievementPrizeCount = getSprite("Achievement/BackIcon/Prize/BackgroundNumber");
			_achievementPrizeCountNum = getLabel("Achievement/BackIcon/Prize/BackgroundNumber/Number");
			_achivementWidget = getWidget("Achievement");
			_achivementForShopWidget = getWidget("AchievementForShop");
			_panel = GetComponent<UIPanel>();
			this.initialized = true;
		}
	}
	
	/// <summary>
	/// Toasts never interrupt; they wait behind whatever is visible.
	/// </summary>
	public virtual NotificationPanel ShowToast(string text, float timeToShow = 1)
	{		
		queue.Enqueue(new Notification(text, timeToShow));
		if (!toastVisible) showNext();
		return this;
	}

	/// <summary>
	/// Does nothing while another notification is visible. It hides the other three widgets, resets
	/// alpha to 0 and tweens it to 1 over 0.3 s.
	/// </summary>
	protected virtual NotificationPanel createToast(string text, float timeToShow = 1)
	{
		
		if (!initialized) Start();
		
		if (!toastVisible)
		{			
			toastVisible = true;
			gameObject.SetActive(true);
			
			_textToast.text = Translate.l(text);
			_achivementWidget.gameObject.SetActive(false);
			_achivementForShopWidget.gameObject.SetActive(false);
			_levelLockNotification.gameObject.SetActive(false);
			_toastWidget.gameObject.SetActive(true);
			
			_panel.alpha = 0;
			TweenAlpha ta = TweenAlpha.Begin(_panel.gameObject, 0.3f, 1);
			ta.eventReceiver = this.gameObject;
			nextTimeForceClose = Time.time + timeToShow + 1;
		}
		return this;
	}

	/// <summary>
	/// Exactly one of the numWorld1 to numWorld3 markers is shown; a world outside 1 to 3 shows
	/// none.
	/// </summary>
	protected virtual NotificationPanel showLevelLockNotification(LevelLockNotification n)
	{
		if (!initialized) Start();
		
		if (!toastVisible)
		{			
			toastVisible = true;
			gameObject.SetActive(true);
			
			_achivementWidget.gameObject.SetActive(false);
			_achivementForShopWidget.gameObject.SetActive(false);
			_toastWidget.gameObject.SetActive(false);
			_levelLockNotification.gameObject.SetActive(true);
			getGO("LevelLockNotification/numWorld1").SetActive(n.World==1);
			getGO("LevelLockNotification/numWorld2").SetActive(n.World==2);
			getGO("LevelLockNotification/numWorld3").SetActive(n.World==3);
			getLabel("LevelLockNotification/num").text = n.Level.ToString();
			
			_panel.alpha = 0;
			TweenAlpha ta = TweenAlpha.Begin(_panel.gameObject, 0.3f, 1);
			ta.eventReceiver = this.gameObject;
			nextTimeForceClose = Time.time + n.TimeToShow + 1;
		}
		return this;
	}


	/// <summary>
	/// A level-lock notice preempts the visible one. Force-closing clears toastVisible, so showNext
	/// displays the new item immediately instead of waiting for the fade-out.
	/// </summary>
	public virtual NotificationPanel ShowToast(int w, int l, float timeToShow = 2)
	{		
		if (toastVisible) NotificationForceClose();
		queue.Enqueue(new LevelLockNotification(w, l, timeToShow));
		if (!toastVisible) showNext();
		return this;
	}

	/// <summary>
	/// Only shop achievements preempt the current notification; normal ones wait in the queue.
	/// </summary>
	public virtual NotificationPanel ShowAchievement(IP.Achievement a, float timeToShow = 2, bool achForShop = false)
	{		
		if (toastVisible && achForShop) NotificationForceClose();
		queue.Enqueue(new Notification(a, timeToShow, achForShop));
		if (!toastVisible) showNext();
		return this;
	}

	/// <summary>
	/// The texture is loaded from Resources under Textures/Achievements. Only the normal variant
	/// fills points and prize. A prize name containing "powerup" is drawn as a sub-sprite on the
	/// bg-powerup background with its count. Any other prize becomes the main sprite, and the Plus
	/// label is hidden when the prize is empty.
	/// </summary>
	protected virtual NotificationPanel createAchievement(string title, string description, string texture, int points, string prize, int qnt, float timeToShow = 3, bool AchievementForShop = false)
	{
		
		if (!initialized) Start();
		
		if (!toastVisible)
		{			
			toastVisible = true;
			gameObject.SetActive(true);

			string parentString = AchievementForShop ? "AchievementForShop":"Achievement";
			getLabel(parentString + "/Content/Title").text = Translate.l(title);
			getLabel(parentString + "/Content/Desc").text = Translate.l(description);
			getTexture(parentString + "/Content/Image").mainTexture = Resources.Load<Texture2D>("Textures/Achievements/" + texture);
			if(!AchievementForShop){
				_achievementPoint.text = points+"pt";
				if(prize.Contains("powerup")){
					_achievementPrize.spriteName = "bg-powerup";
					_achievementPrizeSub.spriteName = prize;
					_achievementPrizeCountNum.text = qnt.ToString();
					_achievementPrizeCount.gameObject.SetActive(true);
					_achievementPrizeSub.gameObject.SetActive(true);
				}else{
					if(string.IsNullOrEmpty(prize)){
						getLabel("Achievement/BackIcon/Plus").gameObject.SetActive(false);
					}else{
						getLabel("Achievement/BackIcon/Plus").gameObject.SetActive(true);
					}
					_achievementPrize.spriteName = prize;
					_achievementPrizeSub.spriteName = null;
					_achievementPrizeCount.gameObject.SetActive(false);
					_achievementPrizeSub.gameObject.SetActive(false);
				}
			}

			_toastWidget.gameObject.SetActive(false);
			_achivementWidget.gameObject.SetActive(!AchievementForShop);
			_achivementForShopWidget.gameObject.SetActive(AchievementForShop);
			_levelLockNotification.gameObject.SetActive(false);
			
			_panel.alpha = 0;
			TweenAlpha ta = TweenAlpha.Begin(_panel.gameObject, 0.3f, 1);
			ta.eventReceiver = this.gameObject;
			nextTimeForceClose = Time.time + timeToShow + 1;
		}
		return this;
	}
	/// <summary>
	/// Does nothing on an empty queue. The display event gets the type and the count left after
	/// dequeuing, so with 3 queued it reports 2.
	/// </summary>
	protected NotificationPanel showNext()
	{
		if (queue.Count>0)
		{
			
			Notification n = queue.Dequeue();
			CurrentNotification = n;
			if (null!=onNotificationDisplay){
				onNotificationDisplay(n.GetTypeNot(), queue.Count);
			}

			switch(n.GetTypeNot())
			{
				case NotificationType.Achievement:
					createAchievement(n.TitleAchievement, n.DescriptionAchievement, n.ImageAchievement, n.PointsAchievement, n.PrizeAchievement, n.QntPrizeAchievement,n.TimeToShow, false);
					break;
				case NotificationType.AchievementForShop:
					createAchievement(n.TitleAchievement, n.DescriptionAchievement, n.ImageAchievement, n.PointsAchievement, n.PrizeAchievement, n.QntPrizeAchievement,n.TimeToShow, true);
					break;
				case NotificationType.LevelLockNotification:
					showLevelLockNotification((LevelLockNotification)n);
					break;
				case NotificationType.Toast:
					createToast(n.TextToast, n.TimeToShow);
					break;
			}
		}
		return this;
	}

	void Update()
	{
		if (nextTimeForceClose != -1 && nextTimeForceClose < Time.time)
		{
			NotificationForceClose();
		}
	}

	/// <summary>
	/// With wait true, NotificationDisappeared is never called, so the queue does not advance and
	/// CurrentNotification stays set. The caller must call showNext itself, as ShowAchievementPanel
	/// does.
	/// </summary>
	public void NotificationForceClose(bool wait = false)
	{		
		if (toastVisible)
		{
			nextTimeForceClose = -1;
			toastVisible = false;
			
			_panel.alpha = 1;
			TweenAlpha ta = TweenAlpha.Begin(_panel.gameObject, 0.3f, 0);
			ta.eventReceiver = this.gameObject;
			if (!wait) ta.callWhenFinished = "NotificationDisappeared";
		}
	}

	/// <summary>
	/// Called by name through the fade-out tween's callWhenFinished. It clears the current item,
	/// reports the remaining queue size and advances.
	/// </summary>
	protected void NotificationDisappeared()
	{
		CurrentNotification = null;
		if (null!=onNotificationHide){
			onNotificationHide(queue.Count);
		}
		showNext();
	}

	/// <summary>
	/// Works only for a normal achievement and never in the race scene. It closes without advancing
	/// the queue, opens the detail panel for the still-set CurrentNotification, and resumes the
	/// queue from the panel's OnClose.
	/// </summary>
	public void ShowAchievementPanel(){
		if(CurrentNotification.GetTypeNot() != NotificationType.Achievement || ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.race_scene){
			return;
		}
		nextTimeForceClose = -1;
		NotificationForceClose(true);
		AchievementPanelPref.Instance.OnClose = ()=>{
			showNext();
		};
		AchievementPanelPref.Instance.Show(CurrentNotification.Achievement);
	}
}
