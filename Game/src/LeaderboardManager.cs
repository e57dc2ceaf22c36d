/*
 * Keeps the local user's leaderboard position up to date.
 */
public static class LeaderboardManager
{
    /// <summary>
    /// Asks the backend for the logged-in user's position on the "Rank" leaderboard; nothing is
    /// asked without a logged-in user.
    /// </summary>
    public static void UpdateLocalUser()
    {
        Player user = GameManager.user;
        if (user == null || string.IsNullOrEmpty(user.id) || user.id != ConnectionController.playFabId)
            return;

        ConnectionController.GetPlayerRanking(user.id, result =>
        {
            foreach (var entry in result.Leaderboard)
            {
                if (entry.PlayFabId == user.id)
                    user.rankPosition = entry.Position;
            }
        }, ConnectionController.PrintPlayFabError);
    }
}
