// Stand-in for the PlayFab service: the title's data kept in one JSON file shared by the game processes on this
// machine (folder from PLAYFAB_STORE_DIR, default <temp>/playfab-store), read-modify-written under a file lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    internal class StoreAccount
    {
        public string PlayFabId, Username, PasswordHash, Email, DisplayName, AndroidDeviceId;
        public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        public List<string> Tags = new List<string>();
    }

    // A segment holds every player (no Tag) or the players carrying its Tag.
    internal class StoreSegment
    {
        public string Id, Name, Tag;
    }

    internal class StoreData
    {
        public List<StoreAccount> Accounts = new List<StoreAccount>();
        public List<StoreSegment> Segments;
        // Player id -> the match it registered last; "<match>/<player>" -> time of its last ping (UTC).
        public Dictionary<string, string> Matches = new Dictionary<string, string>();
        public Dictionary<string, DateTime> Pings = new Dictionary<string, DateTime>();

        public StoreAccount Find(string playFabId)
        {
            return Accounts.FirstOrDefault(a => a.PlayFabId == playFabId);
        }

        public StoreAccount Get(string playFabId)
        {
            StoreAccount account = playFabId == null ? null : Find(playFabId);
            if (account == null)
                throw new PlayFabException(PlayFabErrorCode.AccountNotFound, "No player with id " + playFabId, "PlayFabId");
            return account;
        }

        // Players holding the statistic, highest value first; equal values keep the order of creation.
        public List<StoreAccount> Board(string statistic)
        {
            return Accounts.Where(a => a.Statistics.ContainsKey(statistic)).OrderByDescending(a => a.Statistics[statistic]).ToList();
        }
    }

    internal static class PlayFabStore
    {
        static readonly Random random = new Random();

        public static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PLAYFAB_STORE_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Path.GetTempPath(), "playfab-store");
                return Path.Combine(dir, "store.json");
            }
        }

        // Runs the work on a background task over the locked store; its answer or error reaches the caller
        // on the main thread at a later frame, as PlayFab's callbacks do.
        public static void Call<T>(string endpoint, Func<StoreData, T> work, Action<T> resultCallback, Action<PlayFabError> errorCallback)
        {
            Task.Run(() =>
            {
                T result;
                PlayFabError error = null;
                try
                {
                    result = Update(work);
                }
                catch (PlayFabException e)
                {
                    result = default(T);
                    error = e.Error;
                }
                catch (Exception e)
                {
                    result = default(T);
                    error = new PlayFabError { Error = PlayFabErrorCode.ServiceUnavailable, ErrorMessage = e.Message };
                }
                if (error != null)
                {
                    error.ApiEndpoint = endpoint;
                    if (errorCallback != null)
                        UnityEngine.EngineHost.Post(() => errorCallback(error));
                }
                else if (resultCallback != null)
                    UnityEngine.EngineHost.Post(() => resultCallback(result));
            });
        }

        public static T Update<T>(Func<StoreData, T> work)
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = Lock(path))
            {
                string text = new StreamReader(file, Encoding.UTF8).ReadToEnd();
                StoreData data = text.Trim().Length == 0 ? new StoreData() : JsonConvert.DeserializeObject<StoreData>(text);
                if (data.Segments == null)
                    data.Segments = new List<StoreSegment> { Segment("All Players", null), Segment("AI Profiles", "AI Profile") };
                T result = work(data);
                string changed = JsonConvert.SerializeObject(data, Formatting.Indented);
                if (changed != text)
                {
                    file.SetLength(0);
                    file.Position = 0;
                    byte[] bytes = new UTF8Encoding(false).GetBytes(changed);
                    file.Write(bytes, 0, bytes.Length);
                }
                return result;
            }
        }

        // The file opened for this process alone; other processes and threads wait for it (up to 30 s).
        static FileStream Lock(string path)
        {
            DateTime giveUp = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (DateTime.UtcNow < giveUp)
                {
                    Thread.Sleep(5);
                }
            }
        }

        // The title's segments: ids are fixed by name, so every store gives a segment the same id.
        static StoreSegment Segment(string name, string tag)
        {
            return new StoreSegment { Id = Hex(name).Substring(0, 16), Name = name, Tag = tag };
        }

        public static string Hex(string text)
        {
            using (SHA256 sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }

        public static string NewId()
        {
            lock (random)
                return random.Next().ToString("X8") + random.Next().ToString("X8");
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // Id and display name always; tags and statistics when the constraints ask for them.
        public static PlayerProfileModel Profile(StoreAccount account, PlayerProfileViewConstraints show)
        {
            return new PlayerProfileModel
            {
                PlayerId = account.PlayFabId,
                DisplayName = account.DisplayName,
                Tags = show != null && show.ShowTags ? new List<string>(account.Tags) : null,
                Statistics = show != null && show.ShowStatistics ? Statistics(account, null) : null
            };
        }

        public static List<StatisticValue> Statistics(StoreAccount account, List<string> names)
        {
            return account.Statistics.Where(s => names == null || names.Contains(s.Key))
                .Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList();
        }

        public static PlayerLeaderboardEntry Entry(StoreAccount account, string statistic, int position, PlayerProfileViewConstraints show)
        {
            int value;
            account.Statistics.TryGetValue(statistic, out value);
            return new PlayerLeaderboardEntry
            {
                PlayFabId = account.PlayFabId, DisplayName = account.DisplayName, StatValue = value, Position = position,
                Profile = Profile(account, show)
            };
        }
    }
}
