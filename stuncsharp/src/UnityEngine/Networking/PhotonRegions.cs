/*
 * Maps the Regions enum to lowercase region codes and back, and each getRegion overload returns a
 * new read-only pair of region and code. Both directions look in the one codes table, so MASTER,
 * which has no entry, makes getRegion(Regions) throw ArgumentException and is never returned by
 * the string lookup.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class PhotonRegions
    {
        /// <summary>Photon regions; MASTER means the name server picks the best one by ping.</summary>
        public enum Regions
        {
            MASTER = 0,
            EU = 1,
            US = 2,
            ASIA = 3,
            CN = 4,
        }

        /// <summary>
        /// A region added to the enum also needs an entry here, or getRegion(Regions) throws for
        /// it.
        /// </summary>
        private static readonly Dictionary<Regions, string> codes = new Dictionary<Regions, string>
        {
            { Regions.EU, "eu" },
            { Regions.US, "us" },
            { Regions.ASIA, "asia" },
            { Regions.CN, "cn" },
        };

        public readonly Regions region;
        public readonly string code;

        private PhotonRegions(Regions region, string code)
        {
            this.region = region;
            this.code = code;
        }

        public static PhotonRegions getRegion(Regions region)
        {
            string code;
            if (!codes.TryGetValue(region, out code))
                throw new ArgumentException("Region " + region + " has no region code");

            return new PhotonRegions(region, code);
        }

        /// <summary>The region of a code as the name server lists it (e.g. "eu", "us", "asia").</summary>
        public static PhotonRegions getRegion(string code)
        {
            // A linear scan that ignores case, so "EU" finds EU; the returned code is the table's
            // spelling, "eu", not the caller's.
            foreach (KeyValuePair<Regions, string> entry in codes)
            {
                if (string.Equals(entry.Value, code, StringComparison.OrdinalIgnoreCase))
                    return new PhotonRegions(entry.Key, entry.Value);
            }

            throw new ArgumentException("Unknown region code: " + code);
        }

        /// <summary>
        /// Gives, for example, "EU (eu)". Being explicit, it needs a (string) cast and is not
        /// applied on its own.
        /// </summary>
        public static explicit operator string(PhotonRegions region)
        {
            return region.region + " (" + region.code + ")";
        }
    }
}
