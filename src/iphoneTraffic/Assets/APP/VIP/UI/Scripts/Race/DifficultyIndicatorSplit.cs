/*
 * Points the difficulty indicator at the current user car or the other user car, chosen by
 * joystick, and makes the indicator follow that car.
 */
using UnityEngine;

public class DifficultyIndicatorSplit : DifficultyIndicator
{
	public int joystick;

	protected override void OnEnable()
	{
		if(joystick == 0)
		{
			currentCar = RaceManagerSplit.Instance.GetCurrentUserCar();
		}
		else
		{
			currentCar = RaceManagerSplit.Instance.GetOtherUserCar();
		}

		GetComponent<UIFollowTarget>().target = currentCar.transform;
	}
}
