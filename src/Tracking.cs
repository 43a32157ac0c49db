using System;

/// <summary>
/// The names the game tracks under, their Google Analytics indexes, and the one TrackingManager,
/// which Updater creates.
/// </summary>
public static class Tracking {
	public static TrackingManager Manager;

	public enum Events {
		WebLinkClicked,
		PremiumSpent,
		LoreSpent,
		LevelResetReward,
		UserBucketSet,
		PromoStateSet,
		TenCentRevenue
	}

	public enum EventCategories {
		Social,
		Monetization,
		GameProgress
	}

	// Google Analytics indexes. Dimensions 14 to 17 are set by number in TrackingManager.
	public enum CustomDimensions {
		UserBucket = 1,
		PromoState = 2
	}

	public enum CustomMetrics {
		PremiumSpent = 17,
		PremiumEarned = 18
	}

	/// <summary>
	/// The index of the custom dimension named by the key, -1 for any other key.
	/// </summary>
	public static int dimensionIdxForString(string key) {
		return indexForName(typeof(CustomDimensions), key);
	}

	public static int metricIdxForString(string key) {
		return indexForName(typeof(CustomMetrics), key);
	}

	private static int indexForName(Type names, string key) {
		return Enum.IsDefined(names, key) ? (int)Enum.Parse(names, key) : -1;
	}
}
