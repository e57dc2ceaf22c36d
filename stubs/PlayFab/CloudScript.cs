// Stand-in for the title's PlayFab cloud script: the functions the game calls by name, each plain bookkeeping on the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    internal static class CloudScript
    {
        // Rank change of a match: Elo with this factor, never below 0.
        const int EloFactor = 32;

        // A failing function answers with result.Error, as a script error does; the call itself succeeds.
        public static T Execute<T>(StoreData data, StoreAccount caller, string name, object parameter, T result) where T : ExecuteCloudScriptResult
        {
            result.FunctionName = name;
            try
            {
                JObject args = parameter == null ? new JObject() : JObject.FromObject(parameter);
                JObject answer;
                switch (name)
                {
                    case "RegisterPlayer": answer = Register(caller, args, result.Logs); break;
                    case "RegisterAI": answer = Register(caller, args, result.Logs); break;
                    case "RegisterRankMatch": answer = RegisterRankMatch(data, args, result.Logs); break;
                    case "registerMatch": answer = RegisterMatch(data, args); break;
                    case "checkConnection": answer = CheckConnection(data, args); break;
                    default: throw new InvalidOperationException("No cloud script function named " + name);
                }
                result.FunctionResult = answer;
            }
            catch (Exception e)
            {
                PlayFabException failure = e as PlayFabException;
                result.Error = new ScriptExecutionError { Error = failure != null ? failure.Error.Error.ToString() : "ScriptError", Message = e.Message, StackTrace = e.StackTrace ?? string.Empty };
            }
            return result;
        }

        // Gives a new player its statistics: Rank from the "ranking" argument, no wins, no losses. Ones it has stay.
        static JObject Register(StoreAccount player, JObject args, List<LogStatement> logs)
        {
            if (args["ranking"] != null && !player.Statistics.ContainsKey("Rank"))
                player.Statistics["Rank"] = (int)args["ranking"];
            foreach (string statistic in new[] { "Wins", "Loses" })
                if (!player.Statistics.ContainsKey(statistic))
                    player.Statistics[statistic] = 0;
            Log(logs, "Registered " + player.PlayFabId);
            return JObject.FromObject(player.Statistics);
        }

        // playerWin: 0 draw, 1 playerID won, 2 otherID won. playerType 1 books the result for playerID, 2 for otherID.
        static JObject RegisterRankMatch(StoreData data, JObject args, List<LogStatement> logs)
        {
            string playerId = (string)args["playerID"], otherId = (string)args["otherID"];
            int win = (int)args["playerWin"];
            bool forOther = (int)args["playerType"] == 2;
            StoreAccount player = data.Get(forOther ? otherId : playerId);
            StoreAccount opponent = data.Find(forOther ? playerId : otherId);

            double score = win == 0 ? 0.5 : (win == 1) != forOther ? 1 : 0;
            int rank, opponentRank;
            player.Statistics.TryGetValue("Rank", out rank);
            if (opponent == null || !opponent.Statistics.TryGetValue("Rank", out opponentRank))
                opponentRank = rank;
            double expected = 1 / (1 + Math.Pow(10, (opponentRank - rank) / 400.0));
            player.Statistics["Rank"] = Math.Max(0, rank + (int)Math.Round(EloFactor * (score - expected)));
            if (score != 0.5)
            {
                string statistic = score == 1 ? "Wins" : "Loses";
                int count;
                player.Statistics.TryGetValue(statistic, out count);
                player.Statistics[statistic] = count + 1;
            }
            Log(logs, string.Format("Rank of {0}: {1} -> {2}", player.PlayFabId, rank, player.Statistics["Rank"]));
            return JObject.FromObject(player.Statistics);
        }

        // Starts the player's ping clock for a new match.
        static JObject RegisterMatch(StoreData data, JObject args)
        {
            string playerId = (string)args["playerID"], matchId = (string)args["matchID"] ?? string.Empty;
            data.Matches[playerId] = matchId;
            data.Pings.Remove(matchId + "/" + playerId);
            return new JObject { { "matchID", matchId } };
        }

        // Books the player's ping. Answers PingResultModel: "ping" the seconds since its last ping (0 on the first),
        // "value" 2 when the player itself was silent longer than maxTime, 1 when its opponent was, else 0.
        // An opponent's clock starts at the player's first ping when the opponent has not pinged yet.
        static JObject CheckConnection(StoreData data, JObject args)
        {
            string playerId = (string)args["playerID"], otherId = (string)args["otherID"], match;
            double maxTime = (double)args["maxTime"];
            DateTime now = DateTime.UtcNow, last, other;
            if (!data.Matches.TryGetValue(playerId, out match))
                match = string.Empty;
            foreach (string key in data.Pings.Where(p => (now - p.Value).TotalHours > 1).Select(p => p.Key).ToList())
                data.Pings.Remove(key);

            string playerKey = match + "/" + playerId, otherKey = match + "/" + otherId;
            if (!data.Pings.TryGetValue(playerKey, out last))
                last = now;
            if (!data.Pings.TryGetValue(otherKey, out other))
                data.Pings[otherKey] = other = now;
            data.Pings[playerKey] = now;

            string value = (now - last).TotalSeconds > maxTime ? "2" : (now - other).TotalSeconds > maxTime ? "1" : "0";
            // "ping" is a decimal text with a dot, as a script's number turns into text.
            return new JObject { { "ping", (now - last).TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture) }, { "value", value } };
        }

        static void Log(List<LogStatement> logs, string message)
        {
            logs.Add(new LogStatement { Level = "Info", Message = message });
        }
    }
}
