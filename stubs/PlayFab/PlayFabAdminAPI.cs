// Stand-in for PlayFab's PlayFab.PlayFabAdminAPI (local store; see README "Stand-ins").
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.AdminModels;

namespace PlayFab
{
    public static class PlayFabAdminAPI
    {
        public static void DeletePlayer(DeletePlayerRequest request, Action<DeletePlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Admin/DeletePlayer", data =>
            {
                data.Accounts.Remove(data.Get(request.PlayFabId));
                data.Matches.Remove(request.PlayFabId);
                return new DeletePlayerResult();
            }, resultCallback, errorCallback);
        }

        public static void AddPlayerTag(AddPlayerTagRequest request, Action<AddPlayerTagResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Admin/AddPlayerTag", data =>
            {
                if (string.IsNullOrEmpty(request.TagName))
                    throw new PlayFabException(PlayFabErrorCode.InvalidParams, "TagName is required", "TagName");
                StoreAccount account = data.Get(request.PlayFabId);
                if (!account.Tags.Contains(request.TagName))
                    account.Tags.Add(request.TagName);
                return new AddPlayerTagResult();
            }, resultCallback, errorCallback);
        }

        public static void GetAllSegments(GetAllSegmentsRequest request, Action<GetAllSegmentsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Admin/GetAllSegments", data => new GetAllSegmentsResult
            {
                Segments = data.Segments.Select(s => new GetSegmentResult { Id = s.Id, Name = s.Name }).ToList()
            }, resultCallback, errorCallback);
        }

        // The segment's members: every player, or those carrying its tag.
        public static void GetPlayersInSegment(GetPlayersInSegmentRequest request, Action<GetPlayersInSegmentResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            PlayFabStore.Call("/Admin/GetPlayersInSegment", data =>
            {
                StoreSegment segment = data.Segments.FirstOrDefault(s => s.Id == request.SegmentId);
                if (segment == null)
                    throw new PlayFabException(PlayFabErrorCode.SegmentNotFound, "No segment with id " + request.SegmentId, "SegmentId");
                // Membership comes from the segment's tag alone and every member comes back in one
                // answer with no continuation token, whereas PlayFab segments are defined by
                // filter rules and large ones are paged.
                List<PlayerProfile> profiles = data.Accounts.Where(a => segment.Tag == null || a.Tags.Contains(segment.Tag))
                    .Select(a => new PlayerProfile
                    {
                        PlayerId = a.PlayFabId, DisplayName = a.DisplayName,
                        Statistics = new Dictionary<string, int>(a.Statistics), Tags = new List<string>(a.Tags)
                    }).ToList();
                return new GetPlayersInSegmentResult { ProfilesInSegment = profiles.Count, PlayerProfiles = profiles };
            }, resultCallback, errorCallback);
        }
    }
}
