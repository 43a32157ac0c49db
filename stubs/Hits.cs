// Shared by the analytics stand-ins (Firebase, Facebook, Fabric, Google Analytics): none of them
// sends anything; each keeps the hits it was sent, in order, and logs one line per hit.
namespace Stubs
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using UnityEngine;

    internal static class Hits
    {
        internal static void Record(List<string> sent, string service, string hit)
        {
            sent.Add(hit);
            Debug.Log(service + ": " + hit);
        }

        internal static string Format(IDictionary<string, object> values)
        {
            return values == null ? string.Empty : string.Concat(values.Select(v => " " + v.Key + "=" + Convert(v.Value)));
        }

        internal static string Convert(object value)
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
