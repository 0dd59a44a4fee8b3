/*
 * Shows a badge with the number of pending achievement notifications and hides it at zero,
 * refreshing on enable, on each achievement event while enabled, and every frame.
 */
using UnityEngine;

public class NotificationAchievement : FinderBaseClass
{
	private UILabel _num;
	private GameObject _not;

	private float lastTime = 0;

	void Awake(){
		_num = getLabel ("Not/Label");
		_not = getGO("Not");
		_not.SetActive (false);
	}

	void OnEnable(){
		User.OnAchievement += refreshBadge;
		refreshBadge ();
	}

	void Update(){
		refreshBadge ();
	}

	void OnDisable(){
		User.OnAchievement -= refreshBadge;
	}

	private void refreshBadge(string key = ""){
		int numAch = User.getAchievementNotification ();
		if (numAch > 0) {
			_num.text = numAch.ToString ();
			_not.SetActive (true);
		} else {
			_not.SetActive(false);
		}
	}
}
