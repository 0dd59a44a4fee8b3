/*
 * Holds a direct game between users as the server's parsed JSON gives it: its state, track, world,
 * points, winner and one MDirectRace per user. RetrieveFromDictionay fills the properties from a
 * Dictionary. It shares one AzureWebApiJsonRefMapper with the nested MUser and MDirectRace objects
 * it builds, so any "$ref" entry in the tree resolves. ToDictionary writes the properties back
 * under the same keys. The lookups by user id walk Races, so they need Races filled first.
 * RemoveUserAccounts builds the copy that is sent, with every user stripped to ID and name.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : 1, "Status" : 1, "TrackId" : 3, "World" : 10, "Friends" : false, "Points" : 0, "Winner" : null, "Races" : [...] }</para>
/// </summary>
public class MDirectGame : Model<MDirectGame>
{
    public MDirectGame(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    /// <summary>
    /// Used only by RemoveUserAccounts, which fills the copy by hand instead of parsing a
    /// dictionary.
    /// </summary>
    MDirectGame()
    {
    }

    //MID: the opponent's race is recorded and the other one is to be raced
    public enum STATUS
    {
        /// <summary>
        /// Status holds these values as a plain int, so comparisons cast the enum.
        /// </summary>
        ABORTED = -1,
        MID = 1,
        COMPLETED = 2
    }

    public long ID { get; set; }
    public int Status { get; set; }
    public int TrackId { get; set; }
    public int World { get; set; }
    public bool Friends { get; set; }
    public int Points { get; set; }
    public MUser Winner { get; set; }
    public List<MDirectRace> Races { get; set; }

    /// <summary>
    /// Takes the user from the matching race, so it gives null when no race belongs to the id.
    /// </summary>
    public MUser GetUserById(int id)
    {
        MDirectRace race = GetRaceByUserId(id);
        return race != null ? race.User : null;
    }

    public MDirectRace GetRaceByUserId(int id)
    {
        // The first race whose user has the id is returned; later races with the same id are never
        // reached.
        foreach(MDirectRace race in Races)
        {
            if(race.User.ID == id)
                return race;
        }
        return null;
    }

    public MTournament.UserStatusInTournament GetStatusByUserId(int id)
    {
        // A completed game decides by Winner alone. With Winner.ID 7, user 7 gets youwin and every
        // other id gets youlose, even one with no race in this game.
        if(Status == (int)STATUS.COMPLETED)
            return Winner != null && Winner.ID == id ? MTournament.UserStatusInTournament.youwin : MTournament.UserStatusInTournament.youlose;
        if(Status == (int)STATUS.ABORTED)
            return MTournament.UserStatusInTournament.youleft;

        // In a running game, yourturn means the user's race is not yet COMPLETED (Status other
        // than 1). It gives wait once that race is done, or when the id has no race.
        MDirectRace race = GetRaceByUserId(id);
        if(race != null && race.Status != (int)MDirectRace.STATUS.COMPLETED)
            return MTournament.UserStatusInTournament.yourturn;
        return MTournament.UserStatusInTournament.wait;
    }

    //User.getDifficultyMultiplier of the game's difficulty, the opponent's car level (the card's, or the friend's
    //recorded car); Medium when the opponent's race has none
    public int CalculateUserMultiplier(MUser user)
    {
        // Starts at Medium (2). Each race of another user with CarLevel above 0 overwrites it, so
        // the last such race in Races decides; for example, an opponent with CarLevel 3 gives
        // getDifficultyMultiplier(Hard).
        int opponentLevel = (int)MultiplayerDifficulty.Medium;
        foreach(MDirectRace race in Races)
        {
            if(race.User.ID != user.ID && race.CarLevel > 0)
                opponentLevel = race.CarLevel;
        }
        return User.getDifficultyMultiplier((MultiplayerDifficulty)opponentLevel);
    }

    //A copy whose users carry no accounts, to be sent
    public MDirectGame RemoveUserAccounts()
    {
        // Races and users are new objects, but each race keeps the same Status, CarLevel and Data
        // values.
        MDirectGame game = new MDirectGame();
        game.ID = ID;
        game.Status = Status;
        game.TrackId = TrackId;
        game.World = World;
        game.Friends = Friends;
        game.Points = Points;
        // WithoutAccounts gives null for null, so a game with no winner yet stays without one in
        // the copy.
        game.Winner = MUser.WithoutAccounts(Winner);
        game.Races = new List<MDirectRace>();
        foreach(MDirectRace race in Races)
            game.Races.Add(new MDirectRace(MUser.WithoutAccounts(race.User), race.Status, race.CarLevel, race.Data));
        return game;
    }

    /// <summary>
    /// A dictionary holding "$ref" is swapped for the one the mapper registered under that id, and
    /// the method recurses on it. The id must already have been added to this mapper, or the lookup
    /// throws KeyNotFoundException.
    /// </summary>
    public override MDirectGame RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        // Registers this object and every nested "$id" before anything is parsed, so a "$ref"
        // inside the winner or races resolves even to an object that appears later.
        refm.Add(dict);
        // Each key read here must be present, or the indexer throws. Convert accepts the boxed
        // number types a JSON parser gives, such as long or double.
        ID = Convert.ToInt64(dict["ID"]);
        Status = Convert.ToInt32(dict["Status"]);
        TrackId = Convert.ToInt32(dict["TrackId"]);
        World = Convert.ToInt32(dict["World"]);
        Friends = Convert.ToBoolean(dict["Friends"]);
        Points = Convert.ToInt32(dict["Points"]);
        // A JSON null winner stays null; a present one is parsed as an MUser with the same mapper.
        Winner = dict["Winner"] != null ? new MUser((Dictionary<string, object>)dict["Winner"], refm) : null;

        Races = new List<MDirectRace>();
        foreach(object race in (List<object>)dict["Races"])
            Races.Add(new MDirectRace((Dictionary<string, object>)race, refm));

        return this;
    }

    /// <summary>
    /// Writes plain nested dictionaries with no "$id" or "$ref"; users go out through
    /// MUser.ToDictionary.
    /// </summary>
    public override Dictionary<string, object> ToDictionary()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("ID", ID);
        dict.Add("Status", Status);
        dict.Add("TrackId", TrackId);
        dict.Add("World", World);
        dict.Add("Friends", Friends);
        dict.Add("Points", Points);
        dict.Add("Winner", Winner != null ? Winner.ToDictionary() : null);

        List<object> races = new List<object>();
        foreach(MDirectRace race in Races)
            races.Add(race.ToDictionary());
        dict.Add("Races", races);
        return dict;
    }
}
