// Stand-in for PlayFab's PlayFab.PlayFabClientAPI (local store; see README "Stand-ins"). The player that registered
// or logged in last is this process's session; calls that act for a player need one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        static volatile string session;

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Client/RegisterPlayFabUser", data =>
            {
                string name = request.Username ?? string.Empty;
                if (name.Length < 3 || name.Length > 20 || !name.All(char.IsLetterOrDigit))
                    throw new PlayFabException(PlayFabErrorCode.InvalidUsername, "User name must be 3-20 letters or digits", "Username");
                if (request.Password == null || request.Password.Length < 6 || request.Password.Length > 100)
                    throw new PlayFabException(PlayFabErrorCode.InvalidPassword, "Password must be 6-100 characters", "Password");
                bool hasEmail = !string.IsNullOrEmpty(request.Email);
                // A missing RequireBothUsernameAndEmail counts as false here, so a user name alone
                // is enough; PlayFab treats the flag as true by default and then also requires an
                // email.
                if ((hasEmail || request.RequireBothUsernameAndEmail == true) && !Regex.IsMatch(request.Email ?? string.Empty, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    throw new PlayFabException(PlayFabErrorCode.InvalidEmailAddress, "Invalid email address", "Email");
                if (data.Accounts.Any(a => PlayFabStore.Same(a.Username, name)))
                    throw new PlayFabException(PlayFabErrorCode.UsernameNotAvailable, "User name " + name + " is taken", "Username");
                if (hasEmail && data.Accounts.Any(a => PlayFabStore.Same(a.Email, request.Email)))
                    throw new PlayFabException(PlayFabErrorCode.EmailAddressNotAvailable, "Email address is taken", "Email");
                StoreAccount account = NewAccount(data);
                account.Username = name;
                account.Email = hasEmail ? request.Email : null;
                account.PasswordHash = Hash(account, request.Password);
                if (request.DisplayName != null)
                    SetDisplayName(data, account, request.DisplayName);
                data.Accounts.Add(account);
                session = account.PlayFabId;
                return new RegisterPlayFabUserResult { PlayFabId = account.PlayFabId, Username = name };
            }, resultCallback, errorCallback);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Client/LoginWithPlayFab", data =>
            {
                StoreAccount account = data.Accounts.FirstOrDefault(a => a.Username != null && PlayFabStore.Same(a.Username, request.Username));
                if (account == null)
                    throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "User not found", "Username");
                if (account.PasswordHash != Hash(account, request.Password ?? string.Empty))
                    throw new PlayFabException(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
                return Login(account, false, request.InfoRequestParameters);
            }, resultCallback, errorCallback);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Client/LoginWithAndroidDeviceID", data =>
            {
                if (string.IsNullOrEmpty(request.AndroidDeviceId))
                    throw new PlayFabException(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required", "AndroidDeviceId");
                StoreAccount account = data.Accounts.FirstOrDefault(a => a.AndroidDeviceId == request.AndroidDeviceId);
                bool created = account == null;
                if (created && request.CreateAccount != true)
                    throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "No account for this device");
                if (created)
                {
                    account = NewAccount(data);
                    account.AndroidDeviceId = request.AndroidDeviceId;
                    data.Accounts.Add(account);
                }
                return Login(account, created, request.InfoRequestParameters);
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string caller = session;
            PlayFabStore.Call("/Client/UpdateUserTitleDisplayName", data =>
            {
                StoreAccount account = Caller(data, caller);
                SetDisplayName(data, account, request.DisplayName);
                return new UpdateUserTitleDisplayNameResult { DisplayName = account.DisplayName };
            }, resultCallback, errorCallback);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string caller = session;
            PlayFabStore.Call("/Client/ExecuteCloudScript", data =>
                CloudScript.Execute(data, Caller(data, caller), request.FunctionName, request.FunctionParameter, new ExecuteCloudScriptResult()),
                resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string caller = session;
            PlayFabStore.Call("/Client/GetLeaderboard", data =>
            {
                Caller(data, caller);
                List<StoreAccount> board = data.Board(request.StatisticName);
                int start = Math.Max(0, request.StartPosition), count = Math.Min(request.MaxResultsCount ?? 10, 100);
                return new GetLeaderboardResult
                {
                    Leaderboard = board.Skip(start).Take(count)
                        .Select((a, i) => PlayFabStore.Entry(a, request.StatisticName, start + i, request.ProfileConstraints)).ToList()
                };
            }, resultCallback, errorCallback);
        }

        // The window of MaxResultsCount entries centred on the player; a player without the statistic stands last.
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            string caller = session;
            PlayFabStore.Call("/Client/GetLeaderboardAroundPlayer", data =>
            {
                StoreAccount player = request.PlayFabId != null ? data.Get(request.PlayFabId) : Caller(data, caller);
                List<StoreAccount> board = data.Board(request.StatisticName);
                if (!board.Contains(player))
                    board.Add(player);
                int count = Math.Min(request.MaxResultsCount ?? 10, 100);
                int start = Math.Max(0, Math.Min(board.IndexOf(player) - count / 2, board.Count - count));
                return new GetLeaderboardAroundPlayerResult
                {
                    Leaderboard = board.Skip(start).Take(count)
                        .Select((a, i) => PlayFabStore.Entry(a, request.StatisticName, start + i, request.ProfileConstraints)).ToList()
                };
            }, resultCallback, errorCallback);
        }

        static StoreAccount Caller(StoreData data, string caller)
        {
            if (caller == null || data.Find(caller) == null)
                throw new PlayFabException(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
            return data.Find(caller);
        }

        static StoreAccount NewAccount(StoreData data)
        {
            string id;
            do
                id = PlayFabStore.NewId();
            while (data.Find(id) != null);
            return new StoreAccount { PlayFabId = id };
        }

        static string Hash(StoreAccount account, string password)
        {
            return PlayFabStore.Hex(account.PlayFabId + ":" + password);
        }

        static void SetDisplayName(StoreData data, StoreAccount account, string name)
        {
            if (name == null || name.Length < 3 || name.Length > 25)
                throw new PlayFabException(PlayFabErrorCode.InvalidParams, "Display name must be 3-25 characters", "DisplayName");
            if (data.Accounts.Any(a => a != account && PlayFabStore.Same(a.DisplayName, name)))
                throw new PlayFabException(PlayFabErrorCode.NameNotAvailable, "Display name " + name + " is taken", "DisplayName");
            account.DisplayName = name;
        }

        static LoginResult Login(StoreAccount account, bool created, GetPlayerCombinedInfoRequestParams info)
        {
            session = account.PlayFabId;
            // Only the id and NewlyCreated are set here, with no session ticket or entity token,
            // both of which PlayFab's login result carries.
            LoginResult result = new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created };
            // Of the combined-info request, only player statistics and the profile are filled
            // here; PlayFab also returns the other parts the request asks for, such as user data
            // or inventory.
            if (info != null)
                result.InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                {
                    PlayerStatistics = info.GetPlayerStatistics ? PlayFabStore.Statistics(account, info.PlayerStatisticNames) : null,
                    PlayerProfile = info.GetPlayerProfile ? PlayFabStore.Profile(account, info.ProfileConstraints) : null
                };
            return result;
        }
    }
}
