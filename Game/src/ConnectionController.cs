/*
 * Wraps PlayFab client calls for account registration, login, leaderboards, in-match connection
 * checks and match result reporting, keeping session state in static fields. Each login stores
 * playFabId and copies the Rank, Wins and Loses statistics into GameManager.user; LoginDirect also
 * resends queued match results before reading the player's leaderboard position. During a match
 * the Ping coroutine calls SendPing repeatedly: replies refresh lastPingDate and may end the game,
 * and failures end it once no reply has come for maxPingTime seconds. A failed UpdateRanking is
 * added to unregisterMatchs and kept in PlayerPrefs through UnregisterMatch, and
 * UpdateUnregisterMatchs resends that queue three seconds apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Globalization;

/// <summary>
/// One match result that could not be sent to the ranking cloud script, stored as JSON in
/// PlayerPrefs until UpdateUnregisterMatchs resends it.
/// </summary>
[Serializable]
public struct UnregisterMatch
{
    public string playerID;
    public string otherID;
    public int winState;
    public bool isAI;

    /// <summary>
    /// Writes each record as JSON followed by '/', so two records become "{...}/{...}/". The whole
    /// list replaces the stored value each time, so callers pass the full queue, not just the new
    /// entries.
    /// </summary>
    public static void SaveUnregisterMatchs(List<UnregisterMatch> missings)
    {
        string unregisterMatchsJson = String.Empty;
        foreach (var item in missings)
            unregisterMatchsJson += JsonUtility.ToJson(item) + '/';

        PlayerPrefs.SetString("MissingMatchs", unregisterMatchsJson);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reverses SaveUnregisterMatchs. Splitting the trailing '/' leaves an empty last piece, which
    /// the empty check skips. A missing key gives an empty list.
    /// </summary>
    public static List<UnregisterMatch> GetUnregisterMatchs()
    {
        string unregisterMatchsJson = PlayerPrefs.GetString("MissingMatchs", string.Empty);
        List<UnregisterMatch> missings = new List<UnregisterMatch>();

        if (unregisterMatchsJson != string.Empty)
        {
            string[] unregisterMatchs = unregisterMatchsJson.Split('/');

            foreach (var item in unregisterMatchs)
                if (item != string.Empty)
                    missings.Add((UnregisterMatch)JsonUtility.FromJson(item, typeof(UnregisterMatch)));
        }
        return missings;
    }
}

public class ConnectionController
{
    /// <summary>
    /// Time of the last ping reply, moved back by the measured latency. PingFail compares the
    /// current time against it. It starts at class load, so the first timeout counts from then.
    /// </summary>
    public static DateTime lastPingDate = DateTime.Now;
    /// <summary>
    /// Seconds between pings. It is also subtracted from the reported ping value when computing
    /// latency.
    /// </summary>
    public static float pingDelay = 2.0f;
    public static float maxPingTime = 10.0f;
    public static string playFabId;
    public static string matchID;
    /// <summary>
    /// In-memory copy of the retry queue. UpdateUnregisterMatchs reloads it from PlayerPrefs, and
    /// RegisterMissingMatch appends to it and saves it.
    /// </summary>
    public static List<UnregisterMatch> unregisterMatchs = new List<UnregisterMatch>();

    /// <summary>
    /// Registers with username and email, then runs the RegisterPlayer cloud script with the
    /// configured start rank. resultCallback gets the registration result, not the script result,
    /// and only after the script succeeds.
    /// </summary>
    public static void RegisterRequest(string username, string nickname, string email, string password, Action<RegisterPlayFabUserResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest
        {
            Username = username,
            DisplayName = nickname,
            Email = email,
            Password = password,
            RequireBothUsernameAndEmail = true,
        };

        PlayFabClientAPI.RegisterPlayFabUser(request,
            result =>
            {
                PlayFabClientAPI.ExecuteCloudScript(
                    new ExecuteCloudScriptRequest
                    {
                        FunctionName = "RegisterPlayer",
                        FunctionParameter = new { ranking = GameManager.Instance.data.rank.startRank }
                    },
                    registerResult =>
                    {
                        if (resultCallback != null)
                            resultCallback.Invoke(result);
                    },
                    error => 
                    {
                        // The account already exists at this point, so a script failure reports
                        // the error and then asks for the new player to be deleted; that
                        // deletion's outcome is ignored.
                        if (errorCallback != null)
                            errorCallback.Invoke(error);
                        //erro: excluir usuário registrado
                        PlayFabAdminAPI.DeletePlayer(
                            new PlayFab.AdminModels.DeletePlayerRequest { PlayFabId  = result.PlayFabId },
                            deleteResult => { }, deleteError => { });
                    });
            },
            error => 
            {
                if (errorCallback != null)
                    errorCallback.Invoke(error);
            });
    }

    /// <summary>
    /// Logs in with username and password and asks for the combined info payload, which is where
    /// the statistics read below come from.
    /// </summary>
    public static void LoginRequest(string username, string password, Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        LoginWithPlayFabRequest request = new LoginWithPlayFabRequest
        {
            Username = username,
            Password = password,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetPlayerStatistics = true,
                GetPlayerProfile = true,
                GetTitleData = true,
                GetUserReadOnlyData = true,
                GetUserData = true,
                GetUserAccountInfo = true,
                GetUserInventory = true,
                GetCharacterInventories = true,
                GetCharacterList = true
            }
        };

        PlayFabClientAPI.LoginWithPlayFab(request, 
            result =>
            {
                playFabId = result.PlayFabId;

                // The callback runs before the statistics are copied, so it still sees the
                // previous rank, win and loss values on GameManager.user.
                if (resultCallback != null)
                    resultCallback.Invoke(result);

                //recebe o rank atual
                List<StatisticValue> statistics = result.InfoResultPayload.PlayerStatistics;
                foreach (var item in statistics)
                {
                    // Only these three statistic names are used; any other statistic is ignored,
                    // and a missing one leaves the old user value unchanged.
                    switch (item.StatisticName)
                    {
                        case "Rank":
                            GameManager.user.rankValue = item.Value;
                            break;
                        case "Wins":
                            GameManager.user.winCount = item.Value;
                            break;
                        case "Loses":
                            GameManager.user.loseCount = item.Value;
                            break;
                    }
                }
            },
            error => 
            {
                if (errorCallback != null)
                    errorCallback.Invoke(error);
            });
    }

    //Login sem registro no momento jogador tenta logar no sistema
    public static void RegisterDirect(string username, Action<RegisterPlayFabUserResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        // The device's unique identifier is the password, so LoginDirect with the same username
        // only works from the same device. No email is required.
        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest
        {
            Username = username,
            DisplayName = username,
            Password =  SystemInfo.deviceUniqueIdentifier,
            RequireBothUsernameAndEmail = false
        };

        PlayFabClientAPI.RegisterPlayFabUser(request,
            result =>
            {
                PlayFabClientAPI.ExecuteCloudScript(
                    new ExecuteCloudScriptRequest
                    {
                        FunctionName = "RegisterPlayer",
                        FunctionParameter = new { ranking = GameManager.Instance.data.rank.startRank }
                    },
                    registerResult =>
                    {
                        if (resultCallback != null)
                            resultCallback.Invoke(result);
                    },
                    error =>
                    {
                        if (errorCallback != null)
                            errorCallback.Invoke(error);
                        //erro: excluir usuário registrado
                        PlayFabAdminAPI.DeletePlayer(
                            new PlayFab.AdminModels.DeletePlayerRequest { PlayFabId = result.PlayFabId },
                            deleteResult => { }, deleteError => { });
                    });
            },
            error =>
            {
                if (errorCallback != null)
                    errorCallback.Invoke(error);
            });
    }

    /// <summary>
    /// Device-bound login. If the profile already has a display name, it resends queued match
    /// results and then fetches the leaderboard entry. Otherwise it first runs RegisterPlayer, sets
    /// the display name to the username and then follows the same path. SetRank finishes the flow.
    /// </summary>
    public static void LoginDirect(string username, Action<LoginResult> resultCallback = null, Action<PlayFabError> errorCallback = null)
    {
        LoginWithPlayFabRequest request = new LoginWithPlayFabRequest
        {
            Username = username,
            Password = SystemInfo.deviceUniqueIdentifier,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams
            {
                GetPlayerStatistics = true,
                GetPlayerProfile = true,
                GetTitleData = true,
                GetUserReadOnlyData = true,
                GetUserData = true,
                GetUserAccountInfo = true,
                GetUserInventory = true,
                GetCharacterInventories = true,
                GetCharacterList = true,
                PlayerStatisticNames = new List<string>{"Rank", "Wins", "Loses"},
                ProfileConstraints = new PlayerProfileViewConstraints
                {
                    ShowStatistics = true
                }
            }
        };

        PlayFabClientAPI.LoginWithPlayFab(request,
            result =>
            {
                playFabId = result.PlayFabId;

                // Final step of every successful path. It calls resultCallback first, then fills
                // GameManager.user with the statistics, leaderboard position and name, so the
                // callback sees the user before these updates.
                Action<GetLeaderboardAroundPlayerResult> SetRank = (rankResult) =>
                {

                    if (resultCallback != null)
                        resultCallback.Invoke(result);

                    //recebe os estados
                    List<StatisticValue> statistics = result.InfoResultPayload.PlayerStatistics;
                    foreach (var item in statistics)
                    {
                        switch (item.StatisticName)
                        {
                            case "Rank":
                                //seta o valor do Rank
                                GameManager.user.rankValue = item.Value;
                                break;
                            case "Wins":
                                //seta o valor do total de vitórias
                                GameManager.user.winCount = item.Value;
                                break;
                            case "Loses":
                                //seta o valor do total de derrotas
                                GameManager.user.loseCount = item.Value;
                                break;
                        }
                    }

                    //seta o rank na tela principal
                    foreach (var item in rankResult.Leaderboard)
                    {
                        // The position is set only when the returned entry belongs to this player.
                        // Otherwise rankPosition keeps its earlier value.
                        if (item.PlayFabId == result.PlayFabId)
                            GameManager.user.rankPosition = item.Position;
                    }

                    //seta o nickname na tela principal
                    GameManager.user.name = username;
                };

                if (ValidateUserLogin(result))
                {
                    // Queued match results are resent before the rank is read, so the position
                    // shown includes them. The ranking fetch waits about three seconds per queued
                    // match, and has no wait when the queue is empty.
                    UpdateUnregisterMatchs(
                        () => { GetPlayerRanking(result.PlayFabId, SetRank, errorCallback); });
                }
                else
                {
                    //faz o registro do jogador caso o perfil ainda não tenha nome
                    PlayFabClientAPI.ExecuteCloudScript( 
                    new ExecuteCloudScriptRequest
                    {
                        FunctionName = "RegisterPlayer",
                        FunctionParameter = new { ranking = GameManager.Instance.data.rank.startRank }
                    },
                    registerResult =>
                    {
                        // The display name is set after registration succeeds, so the next login
                        // passes ValidateUserLogin and skips this branch.
                        PlayFabClientAPI.UpdateUserTitleDisplayName(
                            new UpdateUserTitleDisplayNameRequest()
                            {
                                DisplayName = username

                            }, updateName =>
                            {
                                UpdateUnregisterMatchs(
                                    () => { GetPlayerRanking(result.PlayFabId, SetRank, errorCallback); });

                            }, errorName =>
                            {
                                if (errorCallback != null)
                                    errorCallback.Invoke(errorName);
                            });
                    },
                    error =>
                    {
                        if (errorCallback != null)
                            errorCallback.Invoke(error);
                       
                    });
                }
            },
            error =>
            {
                if (errorCallback != null)
                    errorCallback.Invoke(error);
            });
    }

    /// <summary>
    /// True only when the payload, the profile and the display name are all non-null. An empty
    /// display name still counts as valid.
    /// </summary>
    public static bool ValidateUserLogin(LoginResult result)
    {
        return result.InfoResultPayload != null &&
            result.InfoResultPayload.PlayerProfile != null &&
            result.InfoResultPayload.PlayerProfile.DisplayName != null;
    }

    /// <summary>
    /// Logs in by Android device ID and creates the account if there is none. On success only
    /// playFabId is stored; failures are logged.
    /// </summary>
    public static void LoginRequest(string customId)
    {
        LoginWithAndroidDeviceIDRequest request = new LoginWithAndroidDeviceIDRequest { CreateAccount = true, AndroidDeviceId = SystemInfo.deviceUniqueIdentifier, AndroidDevice = SystemInfo.deviceModel };
        PlayFabClientAPI.LoginWithAndroidDeviceID(request, LoginResult, LoginFail);
    }

    static void LoginResult(LoginResult result)
    {
        playFabId = result.PlayFabId;
    }

    static void LoginFail(PlayFabError error)
    {
        PrintPlayFabError(error);
    }

    /// <summary>
    /// Coroutine: waits a random 0 to pingDelay seconds, then sends one ping every pingDelay
    /// seconds with no exit, so it runs until the owner stops it.
    /// </summary>
    public static IEnumerator Ping()
    {
        yield return new WaitForSeconds(
            UnityEngine.Random.Range(0.0f, pingDelay));

        while(true)
        {
            SendPing();

            yield return new WaitForSeconds(pingDelay);
        }
    }

    public static void SendPing()
    {
        // An empty matchID sends nothing; the coroutine keeps looping and tries again next tick.
        if (matchID == String.Empty)
            return;

        // The checkConnection script gets both player IDs and the timeout. Its reply is handled by
        // PingResult, and a failure goes to PingFail.
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = "checkConnection",
            FunctionParameter = new {
                playerID = GameManager.user.id,
                otherID = GameManager.otherUser.id,
                maxTime = maxPingTime
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, PingResult, PingFail);
    }

    /// <summary>
    /// Reads the script's JSON reply into PingResultModel, using its ping and value fields. Nothing
    /// happens when there is no function result.
    /// </summary>
    static void PingResult(ExecuteCloudScriptResult result)
    {
        PrintExecuteCloudScriptResult(result);
        if (result == null || result.FunctionResult == null)
            return;
        
        string resultJson =  result.FunctionResult.ToString();

        PingResultModel model = (PingResultModel)JsonUtility.FromJson(resultJson, typeof(PingResultModel));
        // Parsed with the invariant culture so a '.' decimal works on any device locale. Example:
        // ping "2.5" with pingDelay 2 gives latency 0.5, so lastPingDate becomes now minus 500 ms.
        float latency = float.Parse(model.ping, CultureInfo.InvariantCulture) - pingDelay;
        lastPingDate = DateTime.Now.AddMilliseconds(-((int)(latency * 1000.0f)));


        // Value "2" sends game over with this user's ID and code 2, and "1" with the other user's
        // ID and code 1. Any other value only updates the timestamp.
        if (model.value == "2")
        {
            NetworkingClientMessageController.Instance.SendGameOver(GameManager.user.id, 2);
        }
        else if (model.value == "1")
        {
            NetworkingClientMessageController.Instance.SendGameOver(GameManager.otherUser.id, 1);
        }
    }

    static void PingFail(PlayFabError error)
    {
        PrintPlayFabError(error);

        // Example: with maxPingTime 10, a failure 12 seconds after lastPingDate sends game over
        // for the other user with code 1. Failures inside the window are only logged.
        if ((DateTime.Now - lastPingDate).TotalSeconds > maxPingTime)
            NetworkingClientMessageController.Instance.SendGameOver(GameManager.otherUser.id, 1);
    }

    /// <summary>
    /// Reports this player and the current matchID to the registerMatch script. The outcome is only
    /// logged.
    /// </summary>
    public static void RegisterMatch()
    {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = "registerMatch",
            FunctionParameter = new
            {
                playerID = GameManager.user.id,
                matchID = matchID,
            }
        };
        PlayFabClientAPI.ExecuteCloudScript(request, result => { PrintExecuteCloudScriptResult(result); }, error => { PrintPlayFabError(error); });
    }

    /// <summary>
    /// Reloads the queue from PlayerPrefs and sends each entry through UpdateRanking, one every
    /// three seconds, without waiting for replies. Example: three entries are sent at 0, 3 and 6
    /// seconds; at 9 seconds the callback runs and the first three entries are removed and saved.
    /// </summary>
    public static void UpdateUnregisterMatchs(Action callback = null)
    {
        unregisterMatchs = UnregisterMatch.GetUnregisterMatchs();
        int sending = unregisterMatchs.Count;

        Action<int> register = null;
        register = (count) =>
        {
            if (count < sending)
            {
                var match = unregisterMatchs[count];
                // A send that fails here goes through RegisterMissingMatch, so the entry is added
                // again at the end of the list and saved.
                UpdateRanking(match.playerID, match.otherID, match.winState, match.isAI, null);

                // Invoke runs the callback at once when there is no GameManager, and then every
                // entry is sent at the same moment.
                Invoke(3.0f, () => { register(count + 1); });
            }
            else
            {
                // The callback runs before the sent entries are removed and saved.
                if (callback != null)
                    callback();

                // a result that failed to send was added again behind the ones sent here
                unregisterMatchs.RemoveRange(0, sending);
                UnregisterMatch.SaveUnregisterMatchs(unregisterMatchs);
            }

        };

        register(0);
    }

    /// <summary>
    /// Appends one result to the in-memory queue and saves the whole queue at once, so it survives
    /// a restart.
    /// </summary>
    public static void RegisterMissingMatch(string thisId, string otherId, int winState, bool isAI)
    {
        unregisterMatchs.Add(new UnregisterMatch
        {
            playerID = thisId,
            otherID = otherId,
            winState = winState,
            isAI = isAI
        });

        UnregisterMatch.SaveUnregisterMatchs(unregisterMatchs);
    }

    /// <summary>
    /// Sends the result with playerType 1. Only if that succeeds and isAI is set, a second call
    /// with the same data and playerType 2 follows. The callback runs after the first call whether
    /// it succeeds or fails, and does not wait for the second.
    /// </summary>
    public static void UpdateRanking(string thisId, string otherId, int winState, bool isAI, Action callback = null)
    {
        var request = new ExecuteCloudScriptRequest
        {
            FunctionName = "RegisterRankMatch",
            FunctionParameter = new {
                playerID = thisId,
                otherID = otherId,
                playerWin = winState,
                playerType = 1
            }
        };

        Action UpdateAI = () =>
        {
            var request2 = new ExecuteCloudScriptRequest
            {
                FunctionName = "RegisterRankMatch",
                FunctionParameter = new
                {
                    playerID = thisId,
                    otherID = otherId,
                    playerWin = winState,
                    playerType = 2
                }
            };

            // A failure of this second call is only logged and is not queued for retry.
            PlayFabClientAPI.ExecuteCloudScript(request2, result => { PrintExecuteCloudScriptResult(result); }, error => { PrintPlayFabError(error); });
        };

        PlayFabClientAPI.ExecuteCloudScript(request, result => {
            if (isAI)
                UpdateAI();

            PrintExecuteCloudScriptResult(result);
            if (callback != null)
                callback();

        }, error => { PrintPlayFabError(error); RegisterMissingMatch(thisId, otherId, winState, isAI); if (callback != null) callback(); });

    }

    /// <summary>
    /// Fetches the first 100 entries of the given statistic, from position 0, with display names,
    /// tags and statistics. Only the entry list goes to resultCallback.
    /// </summary>
    public static void GetRanking(string statistic, Action<List<PlayerLeaderboardEntry>> resultCallback, Action<PlayFabError>  errorCallback)
    {
        var request = new GetLeaderboardRequest
        {
            StatisticName = statistic,
            StartPosition = 0,
            MaxResultsCount = 100,
            ProfileConstraints = new PlayerProfileViewConstraints()
            {
                ShowTags = true,
                ShowDisplayName = true,
                ShowStatistics = true
            }
        };

        PlayFabClientAPI.GetLeaderboard(request,
        result =>
        {
            if(result != null)
                Debug.Log(result);

            if (resultCallback != null)
                resultCallback(result.Leaderboard);
        },
        error =>
        {
            if (error != null)
                PrintPlayFabError(error);

            if (errorCallback != null)
                errorCallback(error);
        });
    }

    /// <summary>
    /// Asks for one entry around the player on the Rank statistic, which LoginDirect matches by
    /// PlayFabId to read the position. Results and errors go straight to the given callbacks.
    /// </summary>
    public static void GetPlayerRanking (string id, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
    {
        var request = new GetLeaderboardAroundPlayerRequest
        {
            PlayFabId = id,
            MaxResultsCount = 1,
            StatisticName = "Rank",
            ProfileConstraints = new PlayerProfileViewConstraints()
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, resultCallback, errorCallback);
    }

    /// <summary>
    /// Builds a "Key:" line followed by its "Value:" lines for each error detail, with a blank line
    /// after each group. That text goes in the StackTrace section of the logged message, and {0} in
    /// the format is the line break.
    /// </summary>
    public static void PrintPlayFabError(PlayFabError error)
    {
        string stackTrace = string.Empty;

        if(error != null && error.ErrorDetails != null)
        foreach (KeyValuePair<string, List<string>> entry in error.ErrorDetails)
        {
            stackTrace += string.Format("Key: {0}{1}", entry.Key, Environment.NewLine);

            foreach (string value in entry.Value)
            {
                stackTrace += "Value: " + value + Environment.NewLine;
            }

            stackTrace += Environment.NewLine;
        }

        LogManager.PrintLog(
            string.Format("Message : {1}{0}StackTrace: {2}{0}Error: {3}{0}EndPoint{4} ",
        Environment.NewLine,
        error.ErrorMessage,
        stackTrace,
        error.Error.ToString(),
        error.ApiEndpoint));
    }

    /// <summary>
    /// Logs the script error, with line breaks taken out of its stack trace, and then all of the
    /// script's own log messages as one block. Nothing is logged when there is no error and no
    /// script log.
    /// </summary>
    public static void PrintExecuteCloudScriptResult(ExecuteCloudScriptResult result)
    {
        if (result.Error != null)
        LogManager.PrintLog(
            string.Format("Message : {1}{0}StackTrace: {2}{0}Error:{3} ",
            Environment.NewLine,
            result.Error.Message,
            result.Error.StackTrace.Replace("\n", string.Empty),
            result.Error.Error));

        string logs = string.Empty;
        foreach (var item in result.Logs)
            logs += item.Message + Environment.NewLine;

        if(logs != string.Empty)
            LogManager.PrintLog(logs);
    }

    /// <summary>
    /// Runs the callback after the given delay as a coroutine on GameManager. Without a GameManager
    /// instance it runs at once on the calling stack.
    /// </summary>
    public static void Invoke(float time, Action callback)
    {
        Debug.Log("Start Invoke");

        if(GameManager.Instance != null)
            GameManager.Instance.StartCoroutine(InvokeDelay(time, callback));
        else if(callback != null)
            callback();
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so a time scale of zero holds the callback back until time
    /// runs again.
    /// </summary>
    private static IEnumerator InvokeDelay(float time, Action callback)
    {
        yield return new WaitForSeconds(time);
        if (callback != null)
            callback();

        Debug.Log("Call Invoke");
    }
}
