/*
 * Holds a tournament read from the server: its status, users, games, winner and challenger.
 * GetStatusByUserId reduces it to one UserStatusInTournament for a user. It checks the
 * tournament's end first, then whose turn each open game gives. RefreshStatusAndPoints writes each
 * user's count of won games into MUser.AuxPnt. The model is only read, and ToDictionary throws.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// <para>Example JSON(Unity Dictionary)</para>
/// <para>{ "ID" : 1, "Status" : 0, "Friends" : false, "Users" : [...], "Games" : [...], "Winner" : null, "Challenger" : {...} }</para>
/// <para>Status: 0 running, 2 finished, -1 left by a user</para>
/// </summary>
public class MTournament : Model<MTournament>
{
    public MTournament(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm) : base(dict, refm)
    {
    }

    /// <summary>
    /// Also the result of MDirectGame.GetStatusByUserId.
    /// </summary>
    public enum UserStatusInTournament
    {
        wait,
        yourturn,
        youlose,
        youwin,
        youleft
    }

    public int ID { get; set; }
    public int Status { get; set; }
    public bool Friends { get; set; }
    public List<MUser> Users { get; set; }
    public List<MGame> Games { get; set; }
    public MUser Winner { get; set; }
    public MUser Challenger { get; set; }

    public MUser GetUserById(int id)
    {
        foreach(MUser user in Users)
        {
            if(user.ID == id)
                return user;
        }
        return null;
    }

    public UserStatusInTournament GetStatusByUserId(int id)
    {
        // A finished (2) or left (-1) tournament decides by Winner. With Winner.ID 5 and Status
        // -1, user 5 gets youwin and every other id gets youleft.
        if(Status == 2 || Status == -1)
        {
            if(Winner != null && Winner.ID == id)
                return UserStatusInTournament.youwin;
            return Status == 2 ? UserStatusInTournament.youlose : UserStatusInTournament.youleft;
        }

        foreach(MGame game in Games)
        {
            // Only games with Status 0 or 1 count. The first one whose NextTurn has the id gives
            // yourturn; otherwise the result is wait, including for ids not in the tournament.
            if((game.Status == 0 || game.Status == 1) && game.NextTurn != null && game.NextTurn.ID == id)
                return UserStatusInTournament.yourturn;
        }
        return UserStatusInTournament.wait;
    }

    //Counts the games each user has won
    public void RefreshStatusAndPoints()
    {
        // Winners are matched by ID because each game's Winner is a separate MUser object from
        // those in Users.
        foreach(MUser user in Users)
        {
            // Reset first, so calling this again does not add up. For example, completed games won
            // by users 4, 4 and 9 give AuxPnt 2 to user 4 and 1 to user 9.
            user.AuxPnt = 0;
            foreach(MGame game in Games)
            {
                if(game.Status == 2 && game.Winner != null && game.Winner.ID == user.ID)
                    user.AuxPnt++;
            }
        }
    }

    public override MTournament RetrieveFromDictionay(Dictionary<string, object> dict, AzureWebApiJsonRefMapper refm = null)
    {
        if(refm == null)
            refm = new AzureWebApiJsonRefMapper();
        if(dict.ContainsKey("$ref"))
            return RetrieveFromDictionay(refm.references[Convert.ToInt32(dict["$ref"])], refm);

        // This Add registers every "$id" in the whole tree, so a "$ref" met later in Games, Winner
        // or Challenger can resolve to a user listed anywhere in it.
        refm.Add(dict);
        ID = Convert.ToInt32(dict["ID"]);
        Status = Convert.ToInt32(dict["Status"]);
        Friends = Convert.ToBoolean(dict["Friends"]);

        Users = new List<MUser>();
        foreach(object user in (List<object>)dict["Users"])
            Users.Add(new MUser((Dictionary<string, object>)user, refm));

        Games = new List<MGame>();
        foreach(object game in (List<object>)dict["Games"])
            Games.Add(new MGame((Dictionary<string, object>)game, refm));

        Winner = dict["Winner"] != null ? new MUser((Dictionary<string, object>)dict["Winner"], refm) : null;
        Challenger = dict["Challenger"] != null ? new MUser((Dictionary<string, object>)dict["Challenger"], refm) : null;

        return this;
    }

    public override Dictionary<string, object> ToDictionary()
    {
        throw new NotSupportedException();
    }
}
