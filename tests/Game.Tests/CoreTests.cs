/*
 * Covers two game-wide services. Money is stored so that its plain number never shows in
 * PlayerPrefs, comes back through an export, delete and import round trip, and stops at zero.
 * Escape, through the static back-key stack, cancels a modal wait panel and leaves the stack empty
 * again.
 */
using UnityEngine;
using Xunit;

// The shared services the jobs rest on, through the game classes that use them.
public class CoreTests : GameTest
{
	[Fact]
	public void MoneyIsKeptEncryptedAndComesBackFromABackup()
	{
		Assert.Equal(1500, User.getUserMoney());
		User.addUserMoney(250);
		Assert.Equal(1750, User.getUserMoney());
		Assert.DoesNotContain("1750", PlayerPrefs.GetString(Utils.hash("uM")));

		User.setLoginId("player-1");
		string backup = User.exportData();
		User.deleteLocalData();
		Assert.Equal(1500, User.getUserMoney());
		User.importData(backup);
		Assert.Equal(1750, User.getUserMoney());

		// Taking 5000 from 1750 would give -3250, so this checks that the balance stops at 0
		// instead.
		User.addUserMoney(-5000);
		Assert.Equal(0, User.getUserMoney());
	}

	[Fact]
	public void EscapeCancelsAWaitPanelThroughTheBackKeyStack()
	{
		Utils.RemoveAllNativeBackButtonOp();
		Utils.InitNativeBackButton();
		new GameObject("UI Root").AddComponent<UICamera>();
		bool canceled = false;
		WaitPanel.Instance.ShowModal("label.loading", true).onClickCancel += () => canceled = true;
		PlayerLoop.Frames(30);
		Assert.False(Utils.isBackButtonEmpty());

		// A single Escape pops the wait panel's entry, which runs its cancel handler and hides the
		// panel.
		Input.Press(KeyCode.Escape);
		PlayerLoop.Frames(2);
		Assert.True(canceled);
		Assert.False(WaitPanel.Instance.isVisible);
		Assert.True(Utils.isBackButtonEmpty());
	}
}
