// Stand-in for PlayFab's PlayFab.AdminModels request and result types (local store; see README "Stand-ins").
using System.Collections.Generic;

namespace PlayFab.AdminModels
{
    public class DeletePlayerRequest { public string PlayFabId; }
    public class DeletePlayerResult { }

    public class AddPlayerTagRequest { public string PlayFabId, TagName; }
    public class AddPlayerTagResult { }

    public class GetAllSegmentsRequest { }
    public class GetAllSegmentsResult { public List<GetSegmentResult> Segments; }
    public class GetSegmentResult { public string Id, Name; }

    /// <summary>
    /// Lacks the continuation token and batch size that PlayFab's request pages with.
    /// </summary>
    public class GetPlayersInSegmentRequest { public string SegmentId; }
    public class GetPlayersInSegmentResult
    {
        public int ProfilesInSegment;
        public List<PlayerProfile> PlayerProfiles;
    }

    public class PlayerProfile
    {
        public string PlayerId, DisplayName;
        public Dictionary<string, int> Statistics;
        public List<string> Tags;
    }
}
