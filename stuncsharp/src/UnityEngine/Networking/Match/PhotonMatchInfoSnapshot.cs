/*
 * Adds public setters for seven MatchInfoSnapshot fields: network ID, name, current and maximum
 * size, privacy, match attributes and direct-connect infos. A listed room can then be described
 * field by field after construction, and each setter assigns the value as given, with no checks.
 */
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    /// <summary>A listed room as PhotonMatchmaker.ListMatches describes it.</summary>
    public class PhotonMatchInfoSnapshot : MatchInfoSnapshot
    {
        public void setNetworkId(NetworkID networkId) { this.networkId = networkId; }

        public void setName(string name) { this.name = name; }

        public void setCurrentSize(int currentSize) { this.currentSize = currentSize; }

        public void setMaxSize(int maxSize) { this.maxSize = maxSize; }

        public void setPrivate(bool isPrivate) { this.isPrivate = isPrivate; }

        public void setMatchAttributes(Dictionary<string, long> matchAttributes) { this.matchAttributes = matchAttributes; }

        public void setDirectConnectInfos(List<MatchInfoDirectConnectSnapshot> directConnectInfos) { this.directConnectInfos = directConnectInfos; }
    }
}
