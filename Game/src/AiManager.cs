/*
 * Manages bot opponents backed by real PlayFab player accounts. It finds the bot segment by name,
 * downloads that segment's profiles into a shared static list, and hands one out at random for
 * matches, or builds a local fallback when the list is empty. Initialize must finish its
 * asynchronous chain (segment lookup, then segment load) before GetIAProfile returns anything;
 * until then that method returns null and restarts loading. Tooling methods create bot accounts
 * from random two-word names (register, run a cloud script, then tag), and list or delete the
 * accounts returned for the segment. Two name pools of five word lists each feed the name
 * generator.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.AdminModels;
using PlayFab.ServerModels;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using PlayerProfile = PlayFab.AdminModels.PlayerProfile;
using GetAllSegmentsRequest = PlayFab.AdminModels.GetAllSegmentsRequest;
using GetAllSegmentsResult = PlayFab.AdminModels.GetAllSegmentsResult;
using GetSegmentResult = PlayFab.AdminModels.GetSegmentResult;
using GetPlayersInSegmentRequest = PlayFab.AdminModels.GetPlayersInSegmentRequest;
using GetPlayersInSegmentResult = PlayFab.AdminModels.GetPlayersInSegmentResult;
using AddPlayerTagRequest = PlayFab.AdminModels.AddPlayerTagRequest;
using AddPlayerTagResult = PlayFab.AdminModels.AddPlayerTagResult;
using DeletePlayerRequest = PlayFab.AdminModels.DeletePlayerRequest;
using DeletePlayerResult = PlayFab.AdminModels.DeletePlayerResult;
using ExecuteCloudScriptResult = PlayFab.ServerModels.ExecuteCloudScriptResult;
using RegisterPlayFabUserRequest = PlayFab.ClientModels.RegisterPlayFabUserRequest;
using RegisterPlayFabUserResult = PlayFab.ClientModels.RegisterPlayFabUserResult;
using LoginWithPlayFabRequest = PlayFab.ClientModels.LoginWithPlayFabRequest;
using LoginResult = PlayFab.ClientModels.LoginResult;

public class AiManager
{
    ///////////////////////////////////////
    ///////// Variables /////////////////
    ///////////////////////////////////////
    public static bool Initiliazed {get; private set;}
    /// <summary>
    /// Shared by all callers. Initialize clears it and then replaces it with the list returned by
    /// the segment load, and GetIAProfile may replace it with a one-entry fallback list.
    /// </summary>
    public static List<PlayerProfile> aiProfiles = new List<PlayerProfile>();

    public const string segment_AllPlayers = "507B987377DE5E35";
    public const string segment_AIProfiles = "1AC494A399345BDB";
    /// <summary>
    /// Appended to the display name only. The username stays the bare generated name, so a bot
    /// named X logs in as X but shows as X_AI.
    /// </summary>
    public const string profileNameSuffix = "_AI";
    public const string profileTag = "AI Profile";

    /// <summary>
    /// Cached id of the bot segment. Empty means the next load looks the segment up by name again,
    /// and any failed profile load resets it to empty.
    /// </summary>
    private static string aiSegmentId = string.Empty;
    /// <summary>
    /// Index into aiProfiles of the profile handed out last. -1 or any out-of-range value makes
    /// GetIAProfile pick a new random one.
    /// </summary>
    private static int currentAiProfile = -1;

    /// <summary>
    /// Password given to every bot account, both when registering and when logging in.
    /// </summary>
    private const string developerKey = "Developer_Key_AiManager";

    /// <summary>
    /// List order matters: GetRandomName maps index 0 to prefix, 1 to rank, 2 to attribute, 3 to
    /// weapons and 4 to suffix.
    /// </summary>
    private static readonly AINamePool namePool = new AINamePool(){
        prefix = new List<string>(){
            "A",
            "The",
            "First",
            "TheOnly",
            "His",
            "Master",
            "Sir",
            "Doc",
            "Brother",
            "Father",
            "Mother",
            "Sister",
            "Only",
            "YOUR",
            },
        rank = new List<string>(){
            "Major",
            "Duke",
            "Lord",
            "King",
            "Queen",
            "Sergeant",
            "Admiral",
            "Corporal",
            "Specialist",
            "Private",
            "Officer",
            "Lieutenant",
            "Captain",
            "General",
            },
        attribute = new List<string>(){
            "Deranged",
            "Noob",
            "Kill",
            "SeekN",
            "Punk",
            "Wise",
            "Omni",
            "Fear",
            "Fire",
            "Heroic",
            "Reckless",
            "Daredevil",
            "Bad",
            "Acid",
            "Big",
            "Huge",
            "Fast",
            "N00b",
            "Switch",
            },
        weapons = new List<string>(){
            "Dagger",
            "Grenade",
            "Cannon",
            "M4",
            "Blade",
            "Sword",
            "Spear",
            "Ax",
            "Hammer",
            "Lance",
            "Tykki",
            "Kanuuna",
            "Sapeli",            
            },
        suffix = new List<string>(){
            "Gamer",
            "Tech",
            "Droid",
            "XXX",
            "Player",
            "Destroy",
            "User",
            "Computer",
            "Craft",
            "Geek",
            "Nerd",
            "Techie",
            "Master",
            "Blade",
            "MAYHEM",
            "NUKEM",
            "MAKER",
            "NIGHTMARE",
            "PAINAJAINEN"
            },
        };

    /// <summary>
    /// Word lists for the simpler names requested with little set, indexed 0 to 4 in the order
    /// colors, transport, trucks, bugs, sports.
    /// </summary>
    private static readonly AINamePoolLittle namePoolLittle = new AINamePoolLittle(){
        colors = new List<string>(){
            "Red",
            "Orange",
            "Yellow",
            "Green",
            "Blue",
            "Purple",
            "Black",
            "White",
            "Gold"
            },
        transport = new List<string>(){
            "Bike",
            "Car",
            "Boat",
            "Airplane",
            "Firetruck",
            "MacTruck",
            "Motorcycle",
            "Hovercraft",
            "Snowmobile"
            },
        trucks = new List<string>(){
            "Bulldozer",
            "Loader",
            "Excavator",
            "Backhoe",
            "Dump Truck",
            "CementMixer",
            "Crane",
            "Forklift",
            "Steamroller"
            },
        bugs = new List<string>(){
            "Fly",
            "Worm",
            "Spider",
            "Beetle",
            "Wasp",
            "Hornet",
            "Firefly",
            "Cricket",
            "Grasshopper"
            },
        sports = new List<string>(){
            "Boss",
            "Slugger",
            "Southpaw",
            "Hotshot",
            "SmallFry",
            "Tiger",
            "Ace",
            "Sport",
            "Scooter"
            }
        };

    ///////////////////////////////////////
    ///////// IA Load Method /////////////
    ///////////////////////////////////////

    public static void Initialize()
    {
        // Reset first so GetIAProfile keeps returning null while the requests below are in flight;
        // if any step fails it stays false, and each GetIAProfile call starts loading again.
        Initiliazed = false;

        if(aiProfiles == null)
        {
            aiProfiles = new List<PlayerProfile>();
        }
        else
        {
            aiProfiles.Clear();
        }

        DateTime startTime = DateTime.Now;

        // Runs when the segment load succeeds. It swaps in the server's list rather than filling
        // the cleared one, then marks loading as done and logs the elapsed time.
        Action<List<PlayerProfile>> loadingProfiles = delegate(List<PlayerProfile> profiles)
        {
            aiProfiles = profiles;
            Initiliazed = true;

            DebugProfileList("IA profiles", aiProfiles, startTime);
        };

        Action LoadingAI = null;
        LoadingAI = delegate()
        {
            // Without a cached segment id, the segment list is fetched first and the matching id
            // is cached before its players are loaded.
            if(aiSegmentId == string.Empty)
            {
                UnityEngine.Debug.Log("Request AI segment name");

                GetAISegment(delegate(string segment)
                {
                    UnityEngine.Debug.Log("Request AI profiles from segment: " + segment);
                    aiSegmentId = segment;

                    LoadSegmentProfiles(segment, loadingProfiles, delegate(PlayFabError error)
                    {
                        // Clearing the cache on failure makes the next Initialize repeat the
                        // segment lookup instead of retrying the same id.
                        aiSegmentId = string.Empty;
                    });
                });

                return;
            }

            // With a cached id the segment lookup request is skipped.
            UnityEngine.Debug.Log("Request AI profiles from segment: " + aiSegmentId);
            LoadSegmentProfiles(aiSegmentId, loadingProfiles, delegate(PlayFabError error)
                    {
                        aiSegmentId = string.Empty;
                    });
        };

        LoadingAI();
    }

    /// <summary>
    /// Returns the same profile on every call until reset is passed or the list shrinks so the
    /// index falls out of range. While profiles are not loaded it returns null and starts a load as
    /// a side effect.
    /// </summary>
    public static PlayerProfile GetIAProfile(bool reset = false)
    {
        if(reset)
        {
            currentAiProfile = -1;
        }

        if(Initiliazed)
        {
            if(aiProfiles != null && aiProfiles.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so with 12 profiles
                // the pick is one of indexes 0 to 11.
                if(currentAiProfile < 0 || currentAiProfile >= aiProfiles.Count)
                {
                    currentAiProfile = UnityEngine.Random.Range(0, aiProfiles.Count);
                }

                return aiProfiles[currentAiProfile];
            }

            // Reached when loading finished but the segment held no profiles. A single local
            // profile with an empty player id and a little-pool name is built and kept, so later
            // calls return it too.
            aiProfiles = new List<PlayerProfile>();
            // Rank is drawn around the local user's rank value: for a rankValue of 1000 the range
            // is 880 to 1119. Wins and losses are each 5 to 9.
            aiProfiles.Add(new PlayerProfile()
                {
                    PlayerId = string.Empty,
                    DisplayName = GetAIName(true),
                    Statistics = new Dictionary<string, int>(){
                        {"Rank", UnityEngine.Random.Range(GameManager.user.rankValue - 120, GameManager.user.rankValue + 120)}, 
                        {"Wins", UnityEngine.Random.Range(5, 10)}, 
                        {"Loses", UnityEngine.Random.Range(5, 10)}
                    }
                }
            );

            currentAiProfile = 0;
            return aiProfiles[currentAiProfile];
        }

        // Not loaded yet: start loading again and let the caller try later.
        Initialize();
        return null;
    }

    ///////////////////////////////////////
    ///////// IA Manager Method ///////////
    ///////////////////////////////////////

    //Create Bot Profile
    public static void CreateAIProfile(string AIName)
    {
        // Registers through the client API with the generated name as username and no email. On
        // success the new account id goes to the RegisterAI cloud script and is then tagged, in
        // that order.
        RegisterPlayFabUserRequest request = new RegisterPlayFabUserRequest()
        {
            DisplayName = AIName + profileNameSuffix,
            Username = AIName,
            Password = developerKey,
            RequireBothUsernameAndEmail = false
        };
                
        PlayFabClientAPI.RegisterPlayFabUser(request, delegate(RegisterPlayFabUserResult result)
        {
            if(result != null)
            {
                Debug.Log(result);
            }

            // Tagging is chained inside the cloud-script callback, which SetPlayerRegister calls
            // on success and on failure alike, so the tag request is sent either way.
            SetPlayerRegister(result.PlayFabId, delegate
            {
                SetPlayerTag(result.PlayFabId);
            });
        }, 
        delegate(PlayFabError error)
        {
            if(error != null)
            {
                Debug.Log(error);
            }
        });
    }
    public static void AILogin(string username)
    {
        // Logs in with the shared bot password. The result is only written to the log, and no
        // session data is kept here.
        LoginWithPlayFabRequest request = new LoginWithPlayFabRequest()
        {
            Username = username,
            Password = developerKey
        };

        PlayFabClientAPI.LoginWithPlayFab(request, delegate(LoginResult result)
        {
            if(result != null)
            {
                Debug.Log(result);
            }
        }, 
        delegate(PlayFabError error)
        {
            if(error != null)
            {
                Debug.Log(error);
            }
        });
    }
    public static void SetPlayerRegister(string playFabId, Action callback)
    {
        // Runs the RegisterAI cloud script for the given player through the server API. The
        // callback fires after either outcome, so callers can chain the next step without handling
        // errors.
        PlayFabServerAPI.ExecuteCloudScript(new ExecuteCloudScriptServerRequest()
        {
            PlayFabId = playFabId,
            FunctionName = "RegisterAI"
        }, delegate(ExecuteCloudScriptResult result)
        {
            if(result != null)
            {
                Debug.Log(result);
            }

            if(callback != null)
            {
                callback();
            }
        },
        delegate (PlayFabError error) 
        {
            if(error != null)
            {
                Debug.Log(error);
            }

            if(callback != null)
            {
                callback();
            }
        }
        );
        
    }
    public static void SetPlayerTag(string playFabId)
    {
        // Adds profileTag to the account through the admin API; outcomes are only logged.
        AddPlayerTagRequest request = new AddPlayerTagRequest()
        {
            PlayFabId = playFabId,
            TagName = profileTag
        };
        
        PlayFabAdminAPI.AddPlayerTag(request, delegate(AddPlayerTagResult result)
        {
            if(result != null)
            {
                Debug.Log(result);
            }
        }, 
        delegate(PlayFabError error)
        {
            if(error != null)
            {
                Debug.Log(error);
            }
        });
    }

    public static string GetAIName(bool little = false)
    {
        // Two list indexes from 0 to 4 (Random.Range excludes 5), so a name is one word from each
        // of two lists.
        int[] nLists = new int[]{
            UnityEngine.Random.Range(0, 5),
            UnityEngine.Random.Range(0, 5)
        };

        // Equal picks are separated by moving the first index up one and wrapping 5 to 0. Both 2
        // gives weapons then attribute, and both 4 gives prefix then suffix, such as TheGamer.
        if(nLists[0] == nLists[1])
        {
            nLists[0]++;

            if(nLists[0] >= 5)
            {
                nLists[0] = 0;
            }
            else if(nLists[0] < 0)
            {
                nLists[0] = 4;
            }
        }

        string aiName = string.Empty;
        
        if(little)
        {
            AINamePoolLittle pool = namePoolLittle;
            // Words are joined with no separator. The defaults only appear if an index maps to no
            // list or to an empty one.
            aiName = string.Format("{0}{1}", 
                pool.GetRandomName(nLists[0], "Unknown"), 
                pool.GetRandomName(nLists[1], "Player")
                );
        }
        else
        {
            AINamePool pool = namePool;
            aiName = string.Format("{0}{1}", 
                pool.GetRandomName(nLists[0], "Unknown"), 
                pool.GetRandomName(nLists[1], "Player")
                );
        }

        // Over-long results are replaced whole: suffix PAINAJAINEN (11) followed by rank
        // Specialist (10) is 21 characters, so UnknownPlayer is returned.
        if(aiName.Length > 20)
        {
            return "UnknownPlayer";
        }

        return aiName;
    }

    /// <summary>
    /// Collects distinct names until lenght is reached; zero or a negative count returns an empty
    /// list.
    /// </summary>
    public static List<string> GetAINameList(int lenght, bool little = false)
    {
        List<string> names = new List<string>();

        int sameName = 0;
        int sameNameLimit = 20;

        while(names.Count < lenght)
        {
            string name = GetAIName(little);

            // A duplicate is thrown away and counted. More than 20 duplicates in a row ends the
            // loop, so the list can come back shorter than requested, and any new name resets the
            // count.
            if(names.Contains(name))
            {
                sameName++;

                if(sameName > sameNameLimit)
                {
                    break;
                }

                continue;
            }

            names.Add(name);
            sameName = 0;
        }

        return names;
    }

    ///////////////////////////////////////
    ///////// IA Request Method ///////////
    ///////////////////////////////////////
    public static void GetAISegment(Action<string> callback)
    {
        // Fetches every segment and passes on the id of the first whose lower-cased name contains
        // both ai and profile, such as AI Profiles. If none matches, the callback gets an empty
        // string.
        PlayFabAdminAPI.GetAllSegments(new GetAllSegmentsRequest(), delegate(GetAllSegmentsResult result)
        {
            if (result != null)
            {
                Debug.Log(result);
            }

            if(result != null && result.Segments != null)
            {
                var toFindKeyWords = new List<string>() {"ai", "profile"};
                var search = result.Segments;
                var nSearch = search.Count;

                string segmentIdAI = string.Empty;

                for(int i = 0; i < nSearch; i++)
                {
                    GetSegmentResult segment = search[i];
                    
                    bool foundSegment = true;
                    var segmentName = segment.Name.ToLower();

                    foreach(var key in toFindKeyWords)
                    {
                        if(!segmentName.Contains(key))
                        {
                            foundSegment = false;
                            break;
                        }
                    }

                    if(foundSegment)
                    {
                        segmentIdAI = segment.Id;
                        break;
                    }
                }

                // The callback is not reached when the request fails or returns no segment list,
                // so a chain waiting on it goes no further.
                if(callback != null)
                {
                    callback(segmentIdAI);
                }
            }

        }, delegate(PlayFabError error)
        {
            if(error != null)
            {
                Debug.Log(error);
            }
        });
    }

    public static void LoadSegmentProfiles(string segmentID, Action<List<PlayerProfile>> callback, Action<PlayFabError> errorCallback = null)
    {   
        // Asks the admin API for the players in one segment and hands their profiles to callback.
        // errorCallback runs before the error is logged, and a null success result calls neither.
        PlayFabAdminAPI.GetPlayersInSegment(new GetPlayersInSegmentRequest(){ SegmentId = segmentID },
        delegate(GetPlayersInSegmentResult result)
        {
            if(result != null)
            {
                Debug.Log(result);
            }

            if(result != null && callback != null)
            {
                callback(result.PlayerProfiles);
            }
        },
        delegate (PlayFabError error) 
        {
            if(errorCallback != null)
            {
                errorCallback(error);
            }

            if(error != null)
            {
                Debug.Log(error);
            }
        });
    }

    public static void DeleteAIProfiles(List<string> profilesId)
    {
        // Sends one delete request per id without waiting for earlier ones. Each outcome is only
        // logged, so one failure does not stop the rest.
        foreach(string profileId in profilesId)
        {
            PlayFabAdminAPI.DeletePlayer(new DeletePlayerRequest(){PlayFabId = profileId}, 
            delegate(DeletePlayerResult result)
            {
                if(result != null)
                {
                    Debug.Log(result);
                }
            },
            delegate (PlayFabError error) 
            {
                if(error != null)
                {
                    Debug.Log(error);
                }
            });
        }
    }

    public static void LoadingAllAIProfiles()
    {
        // Lists the segment's profiles with the elapsed request time, without touching aiProfiles
        // or the cached segment id.
        DateTime startTime = DateTime.Now;
        GetAISegment(delegate(string segment)
        {
            LoadSegmentProfiles(segment, delegate(List<PlayerProfile> profiles)
            {
                DebugProfileList("IA profiles", profiles, startTime);
            });
        });
    }

    public static void DeleteAllAIProfiles()
    {
        // Deletes every account the bot segment currently returns, after logging them. It looks
        // the segment up afresh rather than using the cached id.
        DateTime startTime = DateTime.Now;
        GetAISegment(delegate(string segment)
        {
            LoadSegmentProfiles(segment, delegate(List<PlayerProfile> profiles)
            {
                DebugProfileList("IA profiles", profiles, startTime);

                var ids = new List<string>();
                foreach(PlayerProfile profile in profiles)
                {
                    ids.Add(profile.PlayerId);
                }

                DeleteAIProfiles(ids);
            });
        });
    }

    public static void GenerateAIProfiles(int lenght)
    {
        // Uses the full name pool. The name list may stop short after repeated duplicates, so
        // fewer than lenght registrations can be sent, and each runs on its own.
        List<string> names = GetAINameList(lenght, false);
        
        foreach(string name in names)
        {
            AiManager.CreateAIProfile(name);
        }
    }

    ///////////////// Debug /////////////
    public static void DebugProfileList(string label, List<PlayerProfile> profiles, DateTime dateTimeRequest)
    {
        // Elapsed time is measured from when the request chain started, so it covers every round
        // trip in between.
        string message = string.Format("Request Time: {0} seconds{1}", (DateTime.Now - dateTimeRequest).TotalSeconds, Environment.NewLine);
        message += string.Format("{0}: {1}{2}", label, profiles.Count, Environment.NewLine);
        
        foreach(PlayerProfile profile in profiles)
        {
            message += string.Format("    - {0} ({1}){2}", profile.DisplayName, profile.PlayerId, Environment.NewLine);
        }

        Debug.Log(message);
    }

    public static void DebugProfileList(List<PlayerProfile> profiles)
    {
        // Same listing without the timing line, under a fixed label.
        string message = string.Format("IA profiles: {0}{1}", profiles.Count, Environment.NewLine);
        
        foreach(PlayerProfile profile in profiles)
        {
            message += string.Format("    - {0} ({1}){2}", profile.DisplayName, profile.PlayerId, Environment.NewLine);
        }

        Debug.Log(message);
    }
}

/// <summary>
/// Five word lists used by GetAIName. Because it is a struct, the local copy taken in GetAIName
/// still refers to the same List objects.
/// </summary>
struct AINamePool
{
    public List<string> prefix;
    public List<string> rank;
    public List<string> attribute;
    public List<string> weapons;
    public List<string> suffix;

    /// <summary>
    /// Picks a random word from the list chosen by index 0 to 4. Any other index, or a null or
    /// empty list, falls through to defaultName.
    /// </summary>
    public string GetRandomName(int list, string defaultName = "Unknown")
    {
        switch(list)
        {
            case 0:
                if(prefix != null && prefix.Count > 0)
                {
                    return prefix[UnityEngine.Random.Range(0, prefix.Count)];
                }
            break;

            case 1:
                if(rank != null && rank.Count > 0)
                {
                    return rank[UnityEngine.Random.Range(0, rank.Count)];
                }
            break;

            case 2:
                if(attribute != null && attribute.Count > 0)
                {
                    return attribute[UnityEngine.Random.Range(0, attribute.Count)];
                }
            break;

            case 3:
                if(weapons != null && weapons.Count > 0)
                {
                    return weapons[UnityEngine.Random.Range(0, weapons.Count)];
                }
            break;

            case 4:
                if(suffix != null && suffix.Count > 0)
                {
                    return suffix[UnityEngine.Random.Range(0, suffix.Count)];
                }
            break;
        }

        return defaultName;
    }
}

/// <summary>
/// Same scheme as AINamePool, holding the word lists for the little names.
/// </summary>
struct AINamePoolLittle
{
    public List<string> colors;
    public List<string> transport;
    public List<string> trucks;
    public List<string> bugs;
    public List<string> sports;

    public string GetRandomName(int list, string defaultName = "Unknown")
    {
        switch(list)
        {
            case 0:
                if(colors != null && colors.Count > 0)
                {
                    return colors[UnityEngine.Random.Range(0, colors.Count)];
                }
            break;

            case 1:
                if(transport != null && transport.Count > 0)
                {
                    return transport[UnityEngine.Random.Range(0, transport.Count)];
                }
            break;

            case 2:
                if(trucks != null && trucks.Count > 0)
                {
                    return trucks[UnityEngine.Random.Range(0, trucks.Count)];
                }
            break;

            case 3:
                if(bugs != null && bugs.Count > 0)
                {
                    return bugs[UnityEngine.Random.Range(0, bugs.Count)];
                }
            break;

            case 4:
                if(sports != null && sports.Count > 0)
                {
                    return sports[UnityEngine.Random.Range(0, sports.Count)];
                }
            break;
        }

        return defaultName;
    }
}
