/*
 * Tests the game-server client by registering a user, reading it back and checking the error
 * paths. Each request takes a success delegate, which gets the parsed result, the raw JSON and the
 * package, and may take an error delegate, which gets the WWW and the package. The test waits on
 * each reply by running frames until a flag set in a callback flips.
 */
using System;
using UnityEngine;
using Xunit;

// The game-server client (Server, http, ResponsePackage) against the stand-in server, with the player loop running.
public class ServerTests : GameTest
{
	[Fact]
	public void RegisteringStoresTheServerIdAndHashAndASecondCallUpdatesTheUser()
	{
		bool done = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { done = true; });
		RunUntil(() => done);
		int id = User.getUserId();
		Assert.True(id > 0);
		// After the first reply the user holds a positive id and a hash other than the literal
		// "Hash".
		Assert.NotEqual("Hash", User.GetUserHash());

		User.setUserName("Rider");
		done = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { done = true; });
		RunUntil(() => done);
		// A second registration under a new name keeps the same id, so the call updates the
		// existing user rather than creating one; GetUser then shows the name reached the server.
		Assert.Equal(id, User.getUserId());

		string name = null;
		// The result is a dictionary and is mapped into an MUser through the package's refMapper.
		Server.GetUser(delegate(object r, string j, ResponsePackage rp) { name = new MUser((System.Collections.Generic.Dictionary<string, object>)r, rp.refMapper).username; });
		RunUntil(() => name != null);
		Assert.Equal("Rider", name);
	}

	[Fact]
	public void AnErrorEnvelopeReachesTheErrorCallbackWithItsType()
	{
		bool done = false;
		Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { done = true; });
		RunUntil(() => done);
		// With the hash altered, the next call that carries it is refused.
		User.setUserHash("wrong");

		ResponsePackage error = null;
		bool succeeded = false;
		Server.GetUser(delegate(object r, string j, ResponsePackage rp) { succeeded = true; }, delegate(WWW www, ResponsePackage rp) { error = rp; });
		// The wait ends on either outcome, so a wrong success fails the assertion below instead of
		// timing out.
		RunUntil(() => error != null || succeeded);
		Assert.False(succeeded);
		Assert.Equal(ResponsePackage.ErrorTypes.USER_NOT_AUTHORIZED, error.ErrorType);
	}

	[Fact]
	public void ARequestToAServerThatIsNotRunningReachesTheErrorCallback()
	{
		string uri = Server.serverUri;
		// serverUri is static and shared by later tests, so the finally block puts it back. This
		// address answers nothing.
		Server.serverUri = "http://127.0.0.1:9/api/";
		try
		{
			WWW failed = null;
			Server.RegisterUser(delegate(object r, string j, ResponsePackage rp) { }, delegate(WWW www, ResponsePackage rp) { failed = www; });
			RunUntil(() => failed != null);
			Assert.NotNull(failed.error);
			// A failed registration leaves the id at -1.
			Assert.Equal(-1, User.getUserId());
		}
		finally
		{
			Server.serverUri = uri;
		}
	}
}
