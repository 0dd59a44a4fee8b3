using UnityEngine;

// Asks the player to rate the game, until they have gone to rate it.
public class FeedbackCheck : InstantiatedSingleton<FeedbackCheck>
{
	public const string storeUrl = "market://details?id=com.overvolt.game";

	private static bool askedThisRun = false;

	// paid: after a purchase (thanks first); force: ask even if already asked since the game started
	public void PromptRateDialog(bool paid, bool force)
	{
		// The rated flag is set only when OK is pressed; after that the prompt never shows again,
		// even with force.
		string ppRated = Utils.hash("rated");
		if (PPCache.GetBool(ppRated, false) || (askedThisRun && !force))
			return;
		// Set before the answer, so a cancel also counts for this run.
		askedThisRun = true;
		ModalPanel.Instance.ShowModalCancel(paid ? "modal.rate.thanks" : "modal.rate", "?").onClickOk += () =>
		{
			PPCache.SetBool(ppRated, true);
			Application.OpenURL(storeUrl);
		};
	}
}
