/*
 * Runs the pre-race power-up panel. When enabled, it refreshes the user's power-ups and slot
 * buttons, fades the panel in, and re-lays the scroll grid. StartRace either resumes a paused race
 * or fades the panel out and starts the game, using the same duration for both. AnimHand plays a
 * tutorial hand that moves from the first slot's button to the recycle bin and hides itself
 * shortly after the move ends.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class PowerupPanelManager : FinderBaseClass 
{
    public MoneyLabel moneyLabel;
    
    private UIPanel panel;
    
    private GameObject hand;
	private GameObject bin;
	private GameObject pauseButton;

    private UIGrid grid;
    private UIScrollView scroll;

    void Awake()
    {
        // Every child lookup happens once here, so these children must exist when the panel
        // awakes.
        panel = GetComponent<UIPanel>();

        hand = getGO("Hand");
		bin = getGO("RecycleBin");
        grid = this.get<UIGrid>("Powerups/ScrollView/Grid");
        scroll = this.get<UIScrollView>("Powerups/ScrollView");
		pauseButton = getGO("PauseButton");
    }

    void OnEnable()
    {
        // When the panel returns from a pause, the pause button keeps its current state; otherwise
        // it is shown.
        if (SceneSingleton<RaceManager>.Instance.LastStatus == RaceManager.gameStatus.paused)
        {
        }
        else
        {
			pauseButton.SetActive(true);
        }

        ShopManager.CheckUserPowerup();
		refreshSlots();
        
        // Starts from alpha 0 and tweens to 1 over 0.5 seconds.
        panel.alpha = 0;
        TweenAlpha.Begin(gameObject, .5f, 1);

        grid.Reposition();
        // The scroll view is reset one frame after Reposition, once the grid has a new layout.
        Utils.CallWaitFrameCoroutine(() =>
            {
                scroll.ResetPosition();
            }, 1);
    }
    
    public void AnimHand()
    {
        // The effect's delay and render-queue target are set on the loaded prefab before it is
        // instantiated.
        GameObject go = Resources.Load<GameObject>("Prefabs/Shop/HandTouchEffect");
		go.particleSystem.startDelay = .1f;
        go.GetComponent<RenderQueueModifier>().m_target = hand.transform.FindChild("Sprite").GetComponent<UISprite>();
        
        go = (GameObject)Instantiate(go);
        go.transform.parent = hand.transform;
        go.transform.localPosition = Vector3.zero;

        Vector3 initialPosition = getGO("RaceButtons/Slot0").transform.localPosition;
        Vector3 offset = getGO("RaceButtons/Slot0/powerUpShop/Unlocked/BackgroundButton").transform.localPosition;

        // The hand starts at the first slot's position plus the button's local offset, then moves
        // to the bin over 1 second after a 0.5-second delay.
        hand.transform.localPosition = initialPosition + offset;
        var tween = TweenPosition.Begin(hand, 1, bin.transform.localPosition);
		tween.eventReceiver = gameObject;
		// The tween calls _FinishAnimHand by name on this object when it ends.
		tween.callWhenFinished = "_FinishAnimHand";
        tween.delay = .5f;

        hand.transform.FindChild("Sprite").gameObject.SetActive(true);
    }

    void _FinishAnimHand()
    {
        // Hides the hand sprite 0.2 seconds after the move ends.
        Utils.CallDelayCoroutine(() => {
            hand.transform.FindChild("Sprite").gameObject.SetActive(false);
        }, .2f, this);
    }

    public void StartRace()
    {
        // This branch applies only when the pause came during the powerupRace status: it unpauses
        // and goes back to the race instead of starting a new one.
        if (SceneSingleton<RaceManager>.Instance.LastStatus == RaceManager.gameStatus.paused && 
             SceneSingleton<RaceManager>.Instance.Status == RaceManager.gameStatus.powerupRace)
        {
            SceneSingleton<RaceManager>.Instance.TogglePause();
            SceneSingleton<RaceManager>.Instance.BackToRace();
        }
        else
        {
            // The fade-out duration is also passed to StartGame, so the start is given the same
            // 0.5 seconds as the fade.
            float time = .5f;
            panel.alpha = 1;
            TweenAlpha.Begin(gameObject, time, 0);

            SceneSingleton<RaceManager>.Instance.refreshUserPlayer();

			SceneSingleton<RaceManager>.Instance.StartGame(time);
		}
    }
	
	public void refreshSlots()
	{	
		// All three slot buttons are hidden first; then one is shown for each entry of
		// ShopManager.Slots, and if Slots is null they all stay hidden.
		for(int i=0; i < 3; i++)
		{
			getGO("RaceButtons/Slot" + i).SetActive(false);
		}


		if(ShopManager.Slots != null)
		{
			for(int i=0; i < ShopManager.Slots.Length; i++)
			{
				getGO("RaceButtons/Slot" + i).SetActive(true);
				getGO("RaceButtons/Slot" + i).GetComponent<MenuPowerUpShop>().refresh(ShopManager.Slots[i]);
			}
		}
	}

    public GameObject getSlot(int i)
    {
        return getGO("RaceButtons/Slot" + i);
    }

    public UILabel getSlotNumber(int i)
    {
		return getLabel("RaceButtons/Slot" + i + "/powerUpShop/Unlocked/BackgroundNumber/Number");
	}
}
