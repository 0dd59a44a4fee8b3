/*
 * When the lose screen is shown, it awards the credits set for the current world and displays the
 * amount, with the label hidden until the amount is written.
 */
using UnityEngine;

public class LosePanel : MonoBehaviour 
{
	public UILabel PrizeLabel;

    void OnEnable()
	{
		PrizeLabel.transform.parent.gameObject.SetActive(false);
		AssignCredits();
	}

	void AssignCredits()
	{
		// Takes the first entry of the current world's row in the credits table; the amount is
		// shown even when the award below is not given.
		int credits = Client.StarsCredits[RaceManager.world][0];

		if(SceneSingleton<RaceManager>.Instance.PlayerCanTakeMoneyFromRace())
			User.addUserMoney(credits);

		PrizeLabel.text = credits.ToString();
		PrizeLabel.transform.parent.gameObject.SetActive(true);
	}
}
