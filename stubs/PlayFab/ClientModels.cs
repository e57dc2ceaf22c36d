// Stand-in for PlayFab's PlayFab.ClientModels request and result types (local store; see README "Stand-ins").
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class RegisterPlayFabUserRequest
    {
        public string Username, DisplayName, Email, Password;
        public bool? RequireBothUsernameAndEmail;
    }

    public class RegisterPlayFabUserResult
    {
        public string PlayFabId, Username;
    }

    public class LoginWithPlayFabRequest
    {
        public string Username, Password;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithAndroidDeviceIDRequest
    {
        public bool? CreateAccount;
        public string AndroidDeviceId, AndroidDevice;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetPlayerStatistics, GetPlayerProfile, GetTitleData, GetUserReadOnlyData, GetUserData,
            GetUserAccountInfo, GetUserInventory, GetCharacterInventories, GetCharacterList;
        public List<string> PlayerStatisticNames;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowStatistics, ShowTags, ShowDisplayName;
    }

    public class LoginResult
    {
        public string PlayFabId;
        public bool NewlyCreated;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public List<StatisticValue> PlayerStatistics;
        public PlayerProfileModel PlayerProfile;
    }

    public class PlayerProfileModel
    {
        public string PlayerId, DisplayName;
        /// <summary>
        /// Holds plain tag names here, where PlayFab's PlayerProfileModel holds TagModel objects
        /// that carry each name as TagValue.
        /// </summary>
        public List<string> Tags;
        /// <summary>
        /// Uses StatisticValue here, where PlayFab's PlayerProfileModel uses StatisticModel, which
        /// names a statistic with Name rather than StatisticName.
        /// </summary>
        public List<StatisticValue> Statistics;
    }

    public class StatisticValue
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdateUserTitleDisplayNameRequest
    {
        public string DisplayName;
    }

    public class UpdateUserTitleDisplayNameResult
    {
        public string DisplayName;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        // A JSON value: its ToString() is the function's answer as JSON text.
        public object FunctionResult;
        public List<LogStatement> Logs = new List<LogStatement>();
        public ScriptExecutionError Error;
    }

    public class LogStatement
    {
        public string Level, Message;
    }

    public class ScriptExecutionError
    {
        public string Error, Message, StackTrace;
    }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string PlayFabId, StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId, DisplayName;
        public int StatValue, Position;
        public PlayerProfileModel Profile;
    }
}
