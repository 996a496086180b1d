// Stand-in for the KTGameCenter plugin, Game Center's sign-in and leaderboards: no player is signed in here.
using System;

public class KTGameCenter
{
	static KTGameCenter center = new();
	public event Action<string, string> GCScoreSubmitted;
	public static KTGameCenter SharedCenter() => center;
	public void SubmitScore(int score, string leaderboardId)
	{
		Console.WriteLine("Game Center: submit " + score + " to " + leaderboardId);
		GCScoreSubmitted?.Invoke(leaderboardId, "no player is signed in");
	}
}
