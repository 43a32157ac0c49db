using System.Collections.Generic;
using System.Globalization;

namespace MIDEVIA {
	/// <summary>
	/// The remote values that the game's server sends. The server is not part of this code:
	/// SetRemoteValues hands its answer in, which replaces the one before.
	/// </summary>
	public class Constants {
		public static readonly Constants Instance = new Constants();

		private readonly Dictionary<string, string> remoteValues = new Dictionary<string, string>();

		public void SetRemoteValues(IDictionary<string, string> values) {
			remoteValues.Clear();
			foreach (KeyValuePair<string, string> value in values) {
				remoteValues[value.Key] = value.Value;
			}
		}

		public bool GetRemoteBool(string key, bool defaultValue) {
			bool result;
			return remoteValues.ContainsKey(key) && bool.TryParse(remoteValues[key], out result) ? result : defaultValue;
		}

		/// <summary>
		/// A missing value gives 0. The values are all held here once received, so an async lookup
		/// reads them the same way.
		/// </summary>
		public double GetRemoteDouble(string key, bool async = false) {
			double result;
			return remoteValues.ContainsKey(key) && double.TryParse(remoteValues[key], NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
		}
	}
}
