// A row of the multiplayer ranking: position, name, photo and score of a ranked user, or a gap ("...") for null.
public class RankingRow : FinderBaseClass
{
	public void Init(MUserRank rank)
	{
		getGO("Gap").SetActive(rank == null);
		getGO("Row").SetActive(rank != null);
		if (rank == null)
			return;

		bool me = rank.UserID == User.getUserId();
		getGO("Row/Me").SetActive(me);
		getLabel("Row/Position").text = rank.Position > 0 ? rank.Position + "°" : "---";
		getLabel("Row/Score").text = rank.Score.ToString();

		if (rank.User != null)
		{
			getLabel("Row/Name").text = rank.User.username;
			rank.User.AsyncGetUserProfileImage(img => {
				if (img != null)
					getTexture("Row/UserPhoto/Texture").mainTexture = img;
			});
		}
		else
		{
			getLabel("Row/Name").text = me ? User.getUserName() : string.Empty;
		}
	}
}
