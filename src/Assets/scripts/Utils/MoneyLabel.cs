/*
 * Animates a money counter on a UILabel whenever the user's money changes. Each change is queued
 * as a pair of old and new amounts, and Update starts the next pair only after the previous count
 * has finished, so the counts play one after another. While counting, a looping sound plays and
 * the label scales up; a spend also spawns copies of coinAnimPre until the count ends. Disabling
 * the object jumps to the last queued amount and tears down the sound, tween and spawned coins.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (UILabel))]
public class MoneyLabel : MonoBehaviour {

	private const string animCoinPivotName = "AnimCoin";

	private UILabel label = null;

	private bool _running = false;
	/// <summary>
	/// Setting true starts the loop sound at the end of the frame; setting false destroys it, so
	/// the sound follows the counting state.
	/// </summary>
	private bool running{
		get{return _running;}
		set{
			if(value && !_running){
				StartCoroutine("StartSound");
			}else if(!value && _running){
				Destroy(loopAudio);
			}
			_running = value;
		}
	}
	private float step = 0;
	private float realCurrent = 0;
	private int realFrom = 0, realTo = 0;
	/// <summary>
	/// from, to and current always run upward (from &lt;= to) for the end test, while the real
	/// values carry the direction shown on the label.
	/// </summary>
	private int from = 0;
	private float current = 0;
	private int to = 0;
	private bool prevTest = false;
	public bool test = false;
	public float duration = 0.5f;
	private bool sign = true;
	public int testAmount = 100;

	private Queue<KeyValuePair<int,int>> queue=new Queue<KeyValuePair<int, int>>();

	private Transform animCoinPivot;
	public GameObject coinAnimPre;
	private bool runCoinAnim = false;
	public float respawnTime = 0.3f;
	public float paddingSpawn = 30f;
	private int previousMoney = 0;
	private AudioSource loopAudio;

	void Awake(){
		label = GetComponent<UILabel>();
	}

	void OnEnable(){
		User.OnMoneyChange+=MoneyChanged;
		previousMoney=User.getUserMoney();
		label.text=Utils.formatCurrency(User.getUserMoney());
	}

	void OnDisable(){
		User.OnMoneyChange-=MoneyChanged;

		if(queue.Count>0) {
			// Only the last queued target matters here; the label jumps straight to it.
			while (queue.Count!=0) {
				var p = queue.Dequeue();

				to=p.Value;
				realTo=p.Value;
			}
		}

		from = to;
		realFrom = realTo;
		current = to;
		realCurrent = realTo;
		label.text = Utils.formatCurrency(realTo);
		running = false;
		runCoinAnim = false;
		TweenScale ts = GetComponent<TweenScale>();
		if (ts!=null) Destroy(ts);
		gameObject.transform.localScale = new Vector3(1f,1f,1f);
		if(animCoinPivot!=null && gameObject.transform.childCount>0){
			for(int i=0;i<gameObject.transform.childCount;i++){
				Destroy(gameObject.transform.GetChild(i).gameObject);
			}
		}
		if(loopAudio!=null){
			Destroy(loopAudio);
		}
	}

	public void changeMoney(int to){
		// previousMoney links each pair to the one before, so queued counts chain from amount to
		// amount.
		int previous=previousMoney;
		previousMoney=to;

		queue.Enqueue(new KeyValuePair<int, int>(previous,to));

	}

	void consumeQueue() {
		var p = queue.Dequeue();

		int from = p.Key;
		int to = p.Value;
		bool spent = false;

		realFrom = from;
		realTo = to;

		if(from > to) {

			FlurryEvents.Instance.MoneySpent(System.Math.Abs(from - to));

			// A spend is stored reversed so the end test stays current < to; for 500 to 300, from
			// is 300 and to is 500.
			this.from = to;
			this.to = from;
			spent = true;
		} else {

			FlurryEvents.Instance.MoneyGained(System.Math.Abs(to - from));

			this.from = from;
			this.to = to;
		}

		this.current = this.from;
		realCurrent = realFrom;
		// The rate is per second, so the count takes about duration seconds: 200 coins over 0.5 s
		// gives 400 per second. Equal amounts give 0, and the count ends on the next frame.
		this.step = System.Math.Abs(this.from - this.to)/duration;
		this.sign = realTo-realFrom>0 ? true : false;

		this.running = true;
		_BlumpMoneyLabel ();
		if (spent)
			_StartAnimCoin ();

	}

	void Update(){
		if(running){
			label.text = Utils.formatCurrency(animateMoney());
		}
		else if(!running && queue.Count>0){
			consumeQueue();
		}
	}

	int animateMoney(){
		if(current< to) {
			current += step*Time.deltaTime;
			realCurrent+= (step*(sign?1:-1))*Time.deltaTime;

			return (int)realCurrent;
		}else{
			running = false;
			if(loopAudio!=null){
				loopAudio.Stop();
			}
			runCoinAnim = false;
			_BlumpMoneyLabel (false);
			return realTo;
		}
		
	}

	void _StartAnimCoin(){
		SoundManager.playFX(soundFX.fx_cash_out);
		runCoinAnim = true;
		// The pivot is created once and reused by later spends.
		animCoinPivot = transform.Find(animCoinPivotName);
		if(animCoinPivot==null){
			GameObject ps = new GameObject(animCoinPivotName);
			ps.transform.parent = gameObject.transform;
			ps.transform.localScale = new Vector3(1f,1f,1f);
			ps.transform.localPosition = transform.localPosition;
			ps.layer = LayerMask.NameToLayer("2DLayer");
			animCoinPivot = ps.transform;
		}
		StartCoroutine(_AnimCoin(animCoinPivot));
	}

	IEnumerator _AnimCoin(Transform parent){
		GameObject g = (GameObject) Instantiate(coinAnimPre);
		g.transform.parent = parent;
		g.transform.localPosition = Vector3.zero;
		// Each coin starts at a random horizontal offset within ±paddingSpawn. Another follows
		// after a random wait below respawnTime for as long as runCoinAnim stays true.
		g.transform.localPosition+= Vector3.right*Random.Range(-paddingSpawn,paddingSpawn);
		g.transform.localScale = new Vector3(1f,1f,1f);
		g.SetActive(true);

		yield return new WaitForSeconds(Random.Range(0,respawnTime));
		if(runCoinAnim) StartCoroutine(_AnimCoin(parent));
	}

	IEnumerator StartSound(){
		yield return new WaitForEndOfFrame();
		if(loopAudio!=null){
			Destroy(loopAudio);
		}
		loopAudio = SoundManager.playFXLoop (soundFX.fx_counter_numbers);
	}

	void _BlumpMoneyLabel(bool up=true){

		Vector3 from, to;
		// Scales between 1 and 1.3 over 0.2 s: up when a count starts, back down when it ends.
		float f = 1.3f;
		float d = 0.2f;
		if(up) {
			from = Vector3.one;
			to = Vector3.one*f;
		}else{
			from = Vector3.one*f;
			to = Vector3.one;
		}

		
		this.transform.localScale = from;
		TweenScale.Begin(this.gameObject, d, to);
	   

	}


	void MoneyChanged(int money){
		// Changes that arrive while the object is inactive are not queued; OnEnable reads the
		// current amount instead.
		if(this.gameObject.activeSelf) changeMoney(money);
	}
}
