/*
 * Holds a tournament game read from the server: its status, track, the user whose turn is next,
 * the winner, and one MRace per user, linked to users by id. It is filled from the parsed JSON and
 * written back under the same keys. The nested MUser and MRace objects share the reference mapper
 * with it. RemoveUserAccounts prepares a copy whose users carry no accounts.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : 1, "Status" : 0, "TrackId" : 103, "NextTurn" : {...}, "Winner" : null, "Races" : [...] }</para>
/// <para>Status: 0 new, 1 one race done, 2 done, -1 aborted. TrackId: world * 100 + level</para>
/// </summary>
public class MGame : Model<MGame>
{
    /// <summary>
    /// Used only by RemoveUserAccounts.
    /// </summary>
    MGame()
    {
    }

    public MGame(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    public int ID { get; set; }
    public int Status { get; set; }
    public int TrackId { get; set; }
    public MUser NextTurn { get; set; }
    public MUser Winner { get; set; }
    public List<MRace> Races { get; set; }

    /// <summary>
    /// Compares MRace.UserId rather than a user object, and gives null when no race has the id.
    /// </summary>
    public MRace GetRaceByUserId(int userId)
    {
        foreach(MRace race in Races)
        {
            if(race.UserId == userId)
                return race;
        }
        return null;
    }

    //A copy whose users carry no accounts, to be sent
    public MGame RemoveUserAccounts()
    {
        MGame game = new MGame();
        game.ID = ID;
        game.Status = Status;
        game.TrackId = TrackId;
        // WithoutAccounts keeps only ID and username, and turns null into null.
        game.NextTurn = MUser.WithoutAccounts(NextTurn);
        game.Winner = MUser.WithoutAccounts(Winner);
        // The same list object is shared, not copied, so changing Races through the copy changes
        // this game as well.
        game.Races = Races;
        return game;
    }

    public override MGame RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        // A "$ref" dictionary is replaced by the one the mapper registered under that id. The
        // recursion then parses it as a full object with the same mapper.
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);
        Status = Convert.ToInt32(dict["Status"]);
        TrackId = Convert.ToInt32(dict["TrackId"]);
        // JSON null leaves NextTurn or Winner null; any other value must be a dictionary, or the
        // cast throws.
        NextTurn = dict["NextTurn"] != null ? new MUser((Dictionary<string, object>)dict["NextTurn"], refm) : null;
        Winner = dict["Winner"] != null ? new MUser((Dictionary<string, object>)dict["Winner"], refm) : null;

        Races = new List<MRace>();
        foreach(object race in (List<object>)dict["Races"])
            Races.Add(new MRace((Dictionary<string, object>)race, refm));

        return this;
    }

    /// <summary>
    /// NextTurn and Winner are written as full user dictionaries, including accounts unless
    /// Accounts is null. Races are written with their UserId only.
    /// </summary>
    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("ID", ID);
        dict.Add("Status", Status);
        dict.Add("TrackId", TrackId);
        dict.Add("NextTurn", NextTurn != null ? NextTurn.ToDictionary() : null);
        dict.Add("Winner", Winner != null ? Winner.ToDictionary() : null);

        List<object> races = new List<object>();
        foreach(MRace race in Races)
            races.Add(race.ToDictionary());
        dict.Add("Races", races);
        return dict;
    }
}
