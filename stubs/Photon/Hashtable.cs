// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (a Dictionary<object, object> whose indexer answers null for a missing key).
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                return TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public override string ToString()
        {
            return Format(this);
        }

        internal static string Format(IDictionary table)
        {
            if (table == null)
                return "null";
            StringBuilder sb = new StringBuilder("{");
            foreach (DictionaryEntry e in table)
            {
                if (sb.Length > 1)
                    sb.Append(", ");
                sb.Append('(').Append(e.Key == null ? "null" : e.Key.GetType().Name).Append(')').Append(e.Key).Append('=');
                sb.Append('(').Append(e.Value == null ? "null" : e.Value.GetType().Name).Append(')');
                sb.Append(e.Value is IDictionary ? Format((IDictionary)e.Value) : e.Value is IEnumerable && !(e.Value is string) ? string.Join(",", ToStrings((IEnumerable)e.Value)) : e.Value);
            }
            return sb.Append('}').ToString();
        }

        private static IEnumerable<string> ToStrings(IEnumerable items)
        {
            foreach (object o in items)
                yield return o == null ? "null" : o.ToString();
        }
    }
}
