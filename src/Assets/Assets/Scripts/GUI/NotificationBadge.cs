/*
 * Shows the NotificationsManager count on a badge and hides it at zero; negative counts leave it
 * unchanged. Update rechecks at most about once a second.
 */
using UnityEngine;

public class NotificationBadge : FinderBaseClass
{
	private UILabel _num;
	private GameObject _not;

	private float lastTime = 0;

	void Awake(){
		_num = getLabel ("Not/Label");
		_not = getGO("Not");
		_not.SetActive (false);
	}

	void Start(){
		refreshBadge ();
	}

	void Update(){
		refreshBadge ();
	}

	private void refreshBadge(){
		if (Time.time - lastTime > 1) {
			lastTime = Time.time;
			if (NotificationsManager.NumBadge == 0){
				_not.SetActive (false);
			} else if (NotificationsManager.NumBadge > 0){
				_num.text = NotificationsManager.NumBadge.ToString ();
				_not.SetActive (true);
			}
		}
	}
}
