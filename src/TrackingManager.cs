/*
 * Sends game analytics to Google Analytics, Firebase, Facebook app events and Fabric
 * Answers/Crashlytics from a single object. Callers can attach key/value data to an event name
 * with SetCustomData; TrackEvent later reads it, maps known keys to GA custom dimensions or
 * metrics, and converts supported values to Firebase parameter types. Transaction methods convert
 * prices kept in hundredths of a US cent to dollars, and keep a ten-cent revenue counter and a
 * watched-video counter in PlayerPrefs. Facebook events are dropped until the asynchronous FB.Init
 * callback sets the initialized flag. UpdateFirstDayTracking is meant to be driven every frame and
 * emits timed first-day step events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MIDEVIA;
using System.Linq;
using Fabric.Answers;
using Fabric.Crashlytics;
using Firebase.Analytics;
using Facebook.Unity;

public class TrackingManager {
	/// <summary>
	/// Supplies a transaction id when TrackTransaction is called without one.
	/// </summary>
	public delegate string NextTransactionId();

	public const string TEN_CENTS_REVENUE_KEY = "tencents";
	public const string VIDEOS_WATCHED_KEY = "videoswatched";
	private const int VIDEO_REWARD_REVENUE = 70;
	private const int LOGIN_REVENUE = 0;
	private const int IAP_REVENUE = 583;

	private string currentReferrer;
	/// <summary>
	/// Thresholds in seconds of accumulated play time, 40 steps in all: every 10 s up to 60, every
	/// 30 s up to 300, then every 60 s up to 1800, which is 30 minutes.
	/// </summary>
	private static int[] FIRST_DAY_TRACKING_STEPS = new int[] {0, 10, 20, 30, 40, 50, 60, 90, 120, 150, 180,
		210, 240, 270, 300, 360, 420, 480, 540, 600, 660, 720, 780, 840, 900, 960, 1020, 1080, 1140, 1200,
		1260, 1320, 1380, 1440, 1500, 1560, 1620, 1680, 1740, 1800};
	/// <summary>
	/// Position in FIRST_DAY_TRACKING_STEPS of the next step to report. It is loaded from and saved
	/// to PlayerPrefs under "FirstDayTimeIndex", so steps already sent are not repeated in later
	/// sessions.
	/// </summary>
	private int firstDayTimeIndex;

	private NextTransactionId transactionIdDelegate;

	private GoogleAnalyticsV4 googleAnalytics;

	private string userId;
	/// <summary>
	/// Gates every Google Analytics call. googleAnalytics is only assigned when this is true, so
	/// any new GA call must check it too.
	/// </summary>
	private bool USE_GOOGLE_ANALYTICS = true;

	/// <summary>
	/// Custom data per event name, filled by SetCustomData and read by TrackEvent. Nothing here
	/// removes entries, so attached data stays with every later event of that name until its keys
	/// are overwritten.
	/// </summary>
	private Dictionary<string,Dictionary<string,object>> currentEventData = new Dictionary<string, Dictionary<string, object>>();

	public TrackingManager(GoogleAnalyticsV4 googleAnalytics, NextTransactionId transactionIdDelegate) {
		this.transactionIdDelegate = transactionIdDelegate;
		// PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install starts at the first
		// step.
		this.firstDayTimeIndex = PlayerPrefs.GetInt ("FirstDayTimeIndex");
		if (USE_GOOGLE_ANALYTICS)
		{
			this.googleAnalytics = googleAnalytics;
			// The GA session is started here, and StopSession is its counterpart.
			googleAnalytics.StartSession();
		}

		// Initializing facebook analytics 
		Facebook.Unity.FB.Init(OnFacebookInitialized);
	}

	/// <summary>
	/// Set only by OnFacebookInitialized once FB.Init completes. Until then TrackFacebookEvent
	/// drops events without queuing them.
	/// </summary>
	private bool isFacebookInitialized = false;

	/// <summary>
	/// Each access gives a new builder with its plain fields reset. This stops fields, custom
	/// dimensions and metrics of a previous hit leaking into the next.
	/// </summary>
	private EventHitBuilder EventHitBuilder {
		get { return new EventHitBuilder()
				.SetEventAction(string.Empty)
				.SetEventCategory(string.Empty)
				.SetEventLabel(string.Empty)
				.SetEventValue(0);
		}
	}

	/// <summary>
	/// Like EventHitBuilder, each access returns a fresh builder, here with the screen name
	/// cleared.
	/// </summary>
	private AppViewHitBuilder AppViewHitBuilder {
		get { return new AppViewHitBuilder().SetScreenName (null); }
	}

	private TimingHitBuilder TimingHitBuilder {
		get { return new TimingHitBuilder()
				.SetTimingCategory(string.Empty)
				.SetTimingInterval(0)
				.SetTimingLabel(string.Empty)
				.SetTimingName(string.Empty);
		}
	}

	private ItemHitBuilder ItemHitBuilder {
		get { return new ItemHitBuilder()
				.SetCategory(string.Empty)
				.SetTransactionID(string.Empty)
				.SetName(string.Empty)
				.SetSKU(string.Empty)
				.SetPrice(0.0)
				.SetQuantity(0);
		}
	}

	/// <summary>
	/// The GA transaction always carries USD, even when TrackTransaction receives another currency
	/// for Answers and Facebook.
	/// </summary>
	private TransactionHitBuilder TransactionHitBuilder {
		get { return new TransactionHitBuilder()
				.SetTransactionID(string.Empty)
				.SetRevenue(0.0)
				// Currency code is required if there is revenue associated with the transaction
				.SetCurrencyCode("USD")
				.SetShipping(0.0)
				.SetTax(0.0);
		}
	}
		
	/// <summary>
	/// Firebase calls made after this are tied to the id. The stored userId is also checked by
	/// IAPTransaction and PurchaseValidated to skip test accounts.
	/// </summary>
	public void SetUserId(string id) {
        try {
			userId = id;

			// Set user ID for Firebase tracking
			FirebaseAnalytics.SetUserId(id);

			// Track device's language
			FirebaseAnalytics.SetUserProperty("SystemLanguage", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
        } catch (Exception e) {
            Debug.LogError("SetUserId Error: " + e.Message);
        }
	}

	public void StopSession() {
		if (USE_GOOGLE_ANALYTICS) {
			googleAnalytics.StopSession ();
		}
	}

	/** ATTACH CUSTOM DATA TO NEXT EVENT **/

	public void SetCustomData(string eventName, string key, object value) {
		// The first value for an event name creates its dictionary. It is stored back below, so
		// existing and new entries are handled by the same path.
		Dictionary<string,object> eventData = currentEventData.ContainsKey(eventName) ? currentEventData[eventName] : new Dictionary<string, object>();

		// A key is added only while the dictionary holds fewer than 10 entries, so up to 10 keys
		// can be stored. Keys that are already present are always overwritten.
		if (eventData.Count < 10 || eventData.ContainsKey(key)) { // Event names are limited to 10 dimensions
			// Example: with 10 keys already stored, a new 11th key is silently dropped, but a
			// value for one of the existing 10 still replaces the old one.
			eventData[key] = value;
		}

		currentEventData[eventName] = eventData;
	}

	/// <summary>
	/// Each event name keeps its own 10-key limit, so the same key may be stored for some names and
	/// dropped for others.
	/// </summary>
	public void SetCustomData(string[] events, string key, object value) {
		foreach (string eventName in events) {
			SetCustomData (eventName, key, value);
		}
	}

	/** TRACKING FUNCTIONS **/

	public void TrackEvent(string eventName, string category="General", string label=null, long value=-1) {
        try {
			// truncate event name for firebase to 40 chars
			if(eventName != null && eventName.Length >= 40)
			{
				// Names of 40 or more characters are cut to 40 before the custom-data lookup, so
				// data stored under a longer name is only found if it was stored under the same
				// 40-character prefix.
				eventName = eventName.Substring(0, 40);
			}

			Dictionary<string,object> eventData = currentEventData.ContainsKey(eventName) ? currentEventData[eventName] : null;

			// Starts from a cleared builder. The label stays empty when none is given, and the
			// value is set only when positive, so the default of -1 sends no value.
			EventHitBuilder builder = EventHitBuilder
				.SetEventCategory(category)
				.SetEventAction(eventName);

			if (label != null) {
				builder.SetEventLabel(label);
			}

			if (value > 0) {
				builder.SetEventValue(value);
			}

			// Track events and all parameters if there are any to accompany the event
			if(eventData != null) {
				// build Firebase event list
				var eventList = new Parameter[eventData.Count];
				// Raw values for Facebook, which accepts them unconverted, unlike the typed
				// Firebase parameters.
				Dictionary<string, object> SendParameters = new Dictionary<string, object> ();
				int i = 0;
				foreach (KeyValuePair<string, object> kvp in eventData) {
					// google has strict rules for custom metrics and dimensions on their analytics service, that's why other keys
					// are thrown out
					int idx = Tracking.dimensionIdxForString(kvp.Key);
					if (idx >= 0) {
						builder.SetCustomDimension(idx, kvp.Value.ToString());
					} else {
						idx = Tracking.metricIdxForString(kvp.Key);
						if (idx >= 0) {
							builder.SetCustomMetric(idx, kvp.Value.ToString());
						} else {
							if(Application.isEditor)
								Debug.Log("Can't find event data " + kvp.Key);
						}
					}

					// Check for bool type because Firebase doesn't support bool values
					if (kvp.Value is int) {
						// The int is unboxed before widening to long; casting the boxed object
						// straight to long would throw.
						eventList[i++] = new Parameter(kvp.Key, (long)(int)kvp.Value);
					} else if (kvp.Value is long) {
						eventList[i++] = new Parameter(kvp.Key, (long)kvp.Value);
					} else if (kvp.Value is float) {
						eventList[i++] = new Parameter(kvp.Key, (float)kvp.Value);
					} else if (kvp.Value is double) {
						eventList[i++] = new Parameter(kvp.Key, (double)kvp.Value);
					} else if (kvp.Value is string) {
						eventList[i++] = new Parameter(kvp.Key, kvp.Value as string);
					} else if (kvp.Value is bool){
						// Convert boolean value to long to track it with Firebase
						eventList[i++] = new Parameter(kvp.Key, (bool)(kvp.Value) ? (long)1 : (long)0);
					} else {
						// No parameter is written for this entry, so i falls behind
						// eventData.Count and the check below holds back the event.
						Debug.LogError("Invalid object type for Firebase tracking! " + kvp.Key + ": " + kvp.Value.GetType());
					}

					SendParameters.Add (kvp.Key, kvp.Value);
				}

				// Track event with all parameters & other properties
				// Only track the event if every parameter has a supported type
				if (i == eventData.Count) {
					FirebaseAnalytics.LogEvent(eventName, eventList);
					TrackFacebookEvent(eventName, SendParameters);
				}
			} else {
				// Track event with no parameters
				FirebaseAnalytics.LogEvent(eventName);
				TrackFacebookEvent(eventName);
			}

			if (USE_GOOGLE_ANALYTICS) {
				// GA is logged whether or not custom data existed or Firebase was skipped.
				googleAnalytics.LogEvent (builder);
			}

			if (Application.isEditor) {
				Debug.Log("Tracking event '" + eventName + "' with " + (label != null ? "label " + label : string.Empty) + (value > 0 ? "value " + value : string.Empty) + " custom data:");
				if(eventData != null)
				{
					foreach(KeyValuePair<string,object> kvp in eventData)
					{
						Debug.Log("\t" + kvp.Key + ": " + kvp.Value);
					}
				}
			}
        } catch (Exception e) {
            Debug.LogError("TrackEvent Error: " + e.Message);
        }
	}

	private void TrackFacebookEvent(string eventName, Dictionary<string, object> parameters = null)
	{
		// Events arriving before Facebook finished initializing are discarded here.
		if (!isFacebookInitialized)
			return;

		if (string.IsNullOrEmpty(eventName))
			return;

		// Truncate event name for Facebook to 40 chars
		if (eventName != null && eventName.Length >= 40)
			eventName = eventName.Substring (0, 40);
		
		// A null dictionary selects the overload without parameters. An empty dictionary still
		// goes through the parameter overload.
		if (parameters != null)
			FB.LogAppEvent (eventName, null, parameters);
		else
			FB.LogAppEvent (eventName);
	}

	/// <summary>
	/// The amount is in hundredths of a US cent. Callers outside this class reach it only through
	/// VideoTransaction and IAPTransaction.
	/// </summary>
	private void TrackTransaction(string category, string productName, int amountInHundredthUSDCent, string transactionId = null, int premiumReward = 0, string lastViewedProduct = null, string currency = null) {
        try {
			// Zero or negative amounts skip every tracker, including the GA item and transaction
			// hits.
			if(amountInHundredthUSDCent <= 0)
				return;

			// Only Answers, Facebook and the debug log use this currency, because the GA
			// transaction builder is fixed to USD.
			currency = currency != null ? currency : "USD";

			// the item prices are saved in hundredth of cents, Google will have to have dollars
			double amount = amountInHundredthUSDCent * 0.0001;
					
			if (Application.isEditor)
				Debug.Log ("Tracking transaction '" + productName + "' for $" + amount);

			// The same id links the GA item hit with the GA transaction hit below.
			transactionId = transactionId != null ? transactionId : transactionIdDelegate ();

			ItemHitBuilder builder = ItemHitBuilder
					.SetTransactionID (transactionId)
					.SetCategory (category)
					.SetName (productName)
					.SetSKU (productName)
					.SetPrice (amount)
					.SetQuantity (1);
			// Premium data is attached to the GA item only. Dimensions 14 to 16 are fixed indices,
			// and a missing last-viewed product is sent as "None".
			if (premiumReward > 0) {
				builder.SetCustomMetric ((int)Tracking.CustomMetrics.PremiumEarned, premiumReward.ToString ());
				builder.SetCustomDimension (14 /*PremiumProductReward (IDF_PremiumStore_All)*/, "Paid");
				builder.SetCustomDimension (15 /*PremiumProductRewardType*/, "Payment");
				// Since this tries to track which product lead to the purchase this information is not always given for instance for offerwalls for
				// which the user pays but watches videos for premium to use IAPs
				builder.SetCustomDimension (16 /*PremiumProductLastViewed*/, lastViewedProduct != null ? lastViewedProduct : "None");
			}

			if (USE_GOOGLE_ANALYTICS) {
				googleAnalytics.LogItem (builder);

				googleAnalytics.LogTransaction (TransactionHitBuilder
					.SetTransactionID (transactionId)
					.SetRevenue (amount)
					.SetAffiliation ("BonusSelection")
				);
			}

			Debug.Log("TrackTransaction " + productName + ": " + amount + currency);

			// Only IAP transactions reach Answers and Facebook purchases; incentivized video
			// transactions stay in GA.
			if(category.Equals("IAP"))
			{
				Dictionary<string,object> customData = null;
				// customData stays null when no last viewed product is known.
				if (lastViewedProduct != null) {
					customData = new Dictionary<string, object> ();
					customData.Add ("LastViewedProduct", lastViewedProduct);
				}

				Answers.LogPurchase((decimal)amount, currency, true, productName, category, productName, customData);
				FB.LogPurchase((float)amount, currency);
			}
        } catch (Exception e) {
            Debug.LogError("TrackTransaction Error: " + e.Message);
        }
	}

	public void ClickIAPButton(string productId) {
        try {
			string currency = Updater.Instance.PlatformManager.GetCurrency(productId);
			// Uses the same hundredths-of-a-cent scaling as TrackTransaction. A kreds fallback of
			// 0 means a product with no platform price is reported as 0.
			Debug.Log("StartCheckout " + (priceForProduct(productId, 0) * 0.0001) + currency);
			Answers.LogStartCheckout((decimal)(priceForProduct(productId, 0) * 0.0001), currency, 1);// Count of items only 1

			FirebaseAnalytics.LogEvent("iap_clicked", "product", productId);
			TrackFacebookEvent("iap_clicked", new Dictionary<string, object> () { { "product", productId } });
        } catch (Exception e) {
            Debug.LogError("ClickIAPButton Error: " + e.Message);
        }
	}

	/// <summary>
	/// GA receives a screen view, while Firebase gets both a "GameProgress" user property and an
	/// "Intro_" funnel event.
	/// </summary>
	public void TrackScreen(string screenName) {
        try {
			if (USE_GOOGLE_ANALYTICS) {
				googleAnalytics.LogScreen (AppViewHitBuilder
					.SetScreenName (screenName)
				);
			}

			// Track screen progress in Firebase
			FirebaseAnalytics.SetUserProperty("GameProgress", screenName);

			// Track app's funnel for Firebase
			// Do not track second login
			if (!Updater.IsCIC) {
				// The funnel event is only sent when Updater.IsCIC is false.
				FirebaseAnalytics.LogEvent("Intro_" + screenName);
				TrackFacebookEvent("Intro_" + screenName);
			}
					
			if(Application.isEditor)
				Debug.Log ("Screen " + screenName);
        } catch (Exception e) {
            Debug.LogError("TrackScreen Error: " + e.Message);
        }
	}

	/// <summary>
	/// Example: eventName "Winter" at level 3 sets property Winter to "Level3" and logs
	/// "Event_Winter_Progress3".
	/// </summary>
	public void TrackEventLevel(string eventName, int level) {
        try {
			// Track event level in Firebase
			FirebaseAnalytics.SetUserProperty(eventName, "Level" + level);

			// Track eventt progress for Firebase
			string logName = "Event_" + eventName + "_Progress" + level;
			FirebaseAnalytics.LogEvent(logName);
			TrackFacebookEvent(logName);

			Debug.Log("Log " + logName);
        } catch (Exception e) {
            Debug.LogError("TrackEventLevel Error: " + e.Message);
        }
	}

	public void TrackAuthMethod(string authMethod) {
        try {
			// Track auth method for Firebase
			FirebaseAnalytics.SetUserProperty("AuthMethod", authMethod);
        } catch (Exception e) {
            Debug.LogError("TrackAuthMethod Error: " + e.Message);
        }
	}

	public void TrackUnbiasedTime(string time) {
        try {
			FirebaseAnalytics.SetUserProperty("UnbiasedTime", time);
        } catch (Exception e) {
            Debug.LogError("TrackUnbiasedTime Error: " + e.Message);
        }
	}

	/// <summary>
	/// Goes to GA only, so nothing is recorded when USE_GOOGLE_ANALYTICS is false.
	/// </summary>
	public void TrackTiming(string category, string name, long interval) {
		if (USE_GOOGLE_ANALYTICS) {
			googleAnalytics.LogTiming (TimingHitBuilder
				.SetTimingCategory (category)
				.SetTimingName (name)
				.SetTimingInterval (interval)
			);
		}
	}

	public void TrackException(string exception, bool isFatal = false, Exception e = null) {
        try {
			if (USE_GOOGLE_ANALYTICS) {
				// GA receives the full message, before the truncation below.
				googleAnalytics.LogException (exception, isFatal);
			}

			/* Tracking exception to Firebase
			 * Max length of an exception content is 100 chars
			 */
			if(exception.Length > 99)
				exception = exception.Substring(0, 99);
			// Firebase and Facebook get at most 99 characters, and the fatal flag is sent as 1 or
			// 0.
			FirebaseAnalytics.LogEvent("exception", new Parameter("content", exception),
				new Parameter("fatal", isFatal ? (long)1 : (long)0));
			TrackFacebookEvent("exception", new Dictionary<string, object>() { { "content", exception }, { "fatal", isFatal ? 1 : 0 } });
							
			/* Report the error to Crashlytics service. If exception object is not passed, the error logged will be empty/missing 
			 * the method/class name, and therefore cannot be grouped properly on the Crashlytics Dashboard. 
			 * For that purpose passing the actual exception object is important.
			 */
			if(e != null) {
				// Crashlytics is only called when an Exception object is passed. It receives the
				// truncated message and that object's stack trace.
				Crashlytics.RecordCustomException(exception, string.Empty, e.StackTrace);
			}
		} catch (Exception ex) {
			Debug.LogError("TrackException Error: " + ex.Message);
        }
	}

	public void SessionTransaction()
    {
	}

	public void VideoTransaction(string productName)
    {
        try {
			// 70 hundredths of a cent is sent as $0.007 to GA, and being no IAP it skips Answers
			// and Facebook.
			TrackTransaction ("IncentivizedVideo", productName, VIDEO_REWARD_REVENUE);

			// Track video in Firebase
			FirebaseAnalytics.SetUserProperty("WatchedVideos", "1");
			FirebaseAnalytics.LogEvent("watched_video", "item_name", productName);
			TrackFacebookEvent("watched_video", new Dictionary<string, object>() { { "item_name", productName } });

            // The count persists across sessions and is reset to 0 each time a ten-cent unit is
            // credited.
            int videosWatched = PlayerPrefs.HasKey (VIDEOS_WATCHED_KEY) ? PlayerPrefs.GetInt (VIDEOS_WATCHED_KEY) : 0;
			videosWatched++;

			// Example: with CPM 2.0 the threshold is 50, so the 50th video adds 1 to the ten-cent
			// counter and stores 0 instead of 50.
			if (videosWatched >= GetAdsNeededForTenCentRevenue ()) {
                Debug.Log("tracking 10c video");

                // Track 10c event, reset count to zero
                int currentTenCents = PlayerPrefs.HasKey (TEN_CENTS_REVENUE_KEY) ? PlayerPrefs.GetInt (TEN_CENTS_REVENUE_KEY) : 0;
				PlayerPrefs.SetInt (TEN_CENTS_REVENUE_KEY, currentTenCents + 1);
				videosWatched = 0;
			}

			PlayerPrefs.SetInt (VIDEOS_WATCHED_KEY, videosWatched);
        } catch (Exception e) {
            Debug.LogError("VideoTransaction Error: " + e.Message);
        }
	}

    /// <summary>
    /// Test views only log the "_test" event and leave the "Intersititials" user property unset.
    /// </summary>
    public void IntersititialVideoTransaction(bool isTest = false)
    {
        try {
            if(isTest) {
                FirebaseAnalytics.LogEvent("watched_intersititial_test");
            } else {
                // Track video in Firebase
                FirebaseAnalytics.SetUserProperty("Intersititials", "1");
                FirebaseAnalytics.LogEvent("watched_intersititial");
            }
        } catch (Exception e) {
            Debug.LogError("IntersititialVideoTransaction Error: " + e.Message);
        }
    }

	public int priceForProduct(string productId, int kredsAmount) {
		// The platform price is divided by 100 and truncated to int. Example: 499000 gives 4990. A
		// zero result falls back to kredsAmount.
		int priceInCents = (int)(Updater.Instance.PlatformManager.GetPrice(productId) / 100);
		if (priceInCents == 0)
			priceInCents = kredsAmount;
			
		return priceInCents;
	}

	public void IAPTransaction(string productName, int kredsAmount, string transactionId, int premiumReward, string lastPremiumName)
    {
        try {
			// Test accounts are filtered only outside the editor. A null or empty userId is
			// treated like a test account, so nothing is tracked before SetUserId.
			if(!Application.isEditor) {
				if (string.IsNullOrEmpty(userId)
						|| userId.Equals("QaAccountOne")
						|| userId.Equals("QaAccountTwo") 
						|| userId.Equals("00000000-0000-0000-0000-000000000001"))
				{
					return; // return here, if it's a test account which did validate at least once successfully check it here!
				}
			}
			// Product names may carry extra parts after '|'. Only the first part is used for the
			// currency and price lookup, while the full name is sent to TrackTransaction.
			string[] productNameParts = productName.Split('|');
			string subProductName = productNameParts[0];
			string currency = Updater.Instance.PlatformManager.GetCurrency(subProductName);

									
			int priceInCents = priceForProduct(subProductName, kredsAmount);
			TrackTransaction("IAP", productName, priceInCents, transactionId, premiumReward, lastPremiumName, currency);

			// Track IAP in Firebase
			FirebaseAnalytics.SetUserProperty("Payer", "1");

            // Track 10cents event
            int kredsPerDollar = kredsAmount / 2; // IAPs should be multiple of 50c and /100
			int currentTenCents = PlayerPrefs.HasKey (TEN_CENTS_REVENUE_KEY) ? PlayerPrefs.GetInt (TEN_CENTS_REVENUE_KEY) : 0;
            PlayerPrefs.SetInt(TEN_CENTS_REVENUE_KEY, currentTenCents + kredsPerDollar);

        } catch (Exception e) {
            Debug.LogError("IAPTransaction Error: " + e.Message);
        }
	}

	public void OfferwallTransaction(int premiumReward)
    {
        try {
            // A remote value of 0 falls back to a divisor of 6.
            double offerWallValue = Constants.Instance.GetRemoteDouble("OfferwallValue", async: true);
            if (offerWallValue == 0)
            {
                offerWallValue = 6;
            }

            // Truncated toward zero. Example: 30 premium with divisor 6 adds 5, and 10 premium
            // adds only 1.
            var tenCentRevenueAmount = (int)(premiumReward / offerWallValue);
            int currentTenCents = PlayerPrefs.HasKey(TEN_CENTS_REVENUE_KEY) ? PlayerPrefs.GetInt(TEN_CENTS_REVENUE_KEY) : 0;
            PlayerPrefs.SetInt(TEN_CENTS_REVENUE_KEY, currentTenCents + tenCentRevenueAmount);

			// Track offerwall in Firebase
			FirebaseAnalytics.SetUserProperty("Offerwall", "1");
			FirebaseAnalytics.LogEvent("used_offerwall", "premium", premiumReward);
			TrackFacebookEvent("used_offerwall", new Dictionary<string, object>() { { "premium", premiumReward } });
        } catch (Exception e) {
            Debug.LogError("OfferwallTransaction Error: " + e.Message);
        }
	}

	public void GemsTransaction(string productName, int premiumPrice) {
        try {
			/*Track in GA
			 */
			if (USE_GOOGLE_ANALYTICS) {
				// The premium price is sent as the event value, as custom metric PremiumSpent and,
				// through the label, with the product name also in custom dimension 17.
				EventHitBuilder eventHitBuilder = EventHitBuilder
					.SetEventCategory (Tracking.EventCategories.Monetization.ToString ())
					.SetEventAction (Tracking.Events.PremiumSpent.ToString ());
				eventHitBuilder.SetCustomMetric ((int)Tracking.CustomMetrics.PremiumSpent, premiumPrice.ToString ());
				eventHitBuilder.SetCustomDimension (17 /* PremiumProduct */, productName);
				eventHitBuilder.SetEventLabel (productName).SetEventValue (premiumPrice);

				googleAnalytics.LogEvent (eventHitBuilder);
			}

			//Also track in Firebase
			Parameter[] parameters = new Parameter[] {
				new Parameter (FirebaseAnalytics.ParameterItemName, productName ?? "-"),
				new Parameter (FirebaseAnalytics.ParameterValue, premiumPrice),
				new Parameter (FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems")
			};

			// A null product name is sent as "-" to both Firebase and Facebook.
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventSpendVirtualCurrency, parameters);
			TrackFacebookEvent(FirebaseAnalytics.EventSpendVirtualCurrency, new Dictionary<string, object>() { { FirebaseAnalytics.ParameterItemName, productName ?? "-" },
				{ FirebaseAnalytics.ParameterValue, premiumPrice }, { FirebaseAnalytics.ParameterVirtualCurrencyName, "Gems" } });


			Debug.Log ("Tracking gem transaction '" + productName + "' for " + premiumPrice);
        } catch (Exception e) {
            Debug.LogError("GemsTransaction Error: " + e.Message);
        }
	}

	public void LoreTransaction(string blueprintName, int lorePrice) {
		// The lore price only becomes the GA event value when it is positive, because TrackEvent
		// ignores non-positive values.
		TrackEvent (Tracking.Events.LoreSpent.ToString (), Tracking.EventCategories.GameProgress.ToString (), blueprintName, lorePrice);
	}


	public void CurrencyRewarded(string currencyName, int amount)
    {
        try {
			// Track currency in Firebase
			Parameter[] parameters = new Parameter[] {
				new Parameter (FirebaseAnalytics.ParameterValue, amount),
				new Parameter (FirebaseAnalytics.ParameterVirtualCurrencyName, currencyName ?? "-")
			};

			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventEarnVirtualCurrency, parameters);
			TrackFacebookEvent(FirebaseAnalytics.EventEarnVirtualCurrency, new Dictionary<string, object>() { 
				{ FirebaseAnalytics.ParameterValue, amount },
				{ FirebaseAnalytics.ParameterVirtualCurrencyName, currencyName ?? "-" } });
        } catch (Exception e) {
            Debug.LogError("CurrencyRewarded Error: " + e.Message);
        }
	}

	public void LevelResetReward(string rewardType, int amount) {
        try {
			// Every reward type is sent as a GA event, but only "Gems" also logs an
			// earn-virtual-currency event.
			TrackEvent (Tracking.Events.LevelResetReward.ToString (), Tracking.EventCategories.GameProgress.ToString (), rewardType, amount);

            if (rewardType.Equals("Gems"))
            {
				CurrencyRewarded (rewardType, amount);
			}
        } catch (Exception e) {
            Debug.LogError("LevelResetReward Error: " + e.Message);
        }
	}

	public void AppOpened() {
        try {
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventAppOpen);
        } catch (Exception e) {
            Debug.LogError("AppOpened Error: " + e.Message);
        }
	}

	public void PresentPromotion(string promoName) {
        try {
			// The quantity is always 1 for one presentation. The promo name doubles as item id and
			// item name.
			Parameter[] parameters = new Parameter[] {
				new Parameter (FirebaseAnalytics.ParameterQuantity, 1), //Amount of this promo viewed
				new Parameter (FirebaseAnalytics.ParameterItemId, promoName ?? "-"), //Promotion's offer id
				new Parameter (FirebaseAnalytics.ParameterItemName, promoName ?? "-"), //The name of this promotion
				new Parameter (FirebaseAnalytics.ParameterItemCategory, "Promotion")
			};

			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventPresentOffer, parameters);
			TrackFacebookEvent(FirebaseAnalytics.EventPresentOffer, new Dictionary<string, object>() { { FirebaseAnalytics.ParameterQuantity, 1 },
				{ FirebaseAnalytics.ParameterItemId, promoName ?? "-" }, 
				{ FirebaseAnalytics.ParameterItemCategory, "Promotion" } });
        } catch (Exception e) {
            Debug.LogError("PresentPromotion Error: " + e.Message);
        }
	}

	public void PurchaseValidated(string productName, string transactionId, string currency, double priceValue) {
        try {
			// Only this one test id is skipped here. A null userId makes Equals throw, which the
			// catch logs, so nothing is tracked.
			if (userId.Equals ("00000000-0000-0000-0000-000000000001"))
				return; //don't track our test users

			Parameter[] parameters = new Parameter[] {
				new Parameter (FirebaseAnalytics.ParameterTransactionId, transactionId ?? "-"),
				new Parameter (FirebaseAnalytics.ParameterValue, priceValue),
				new Parameter (FirebaseAnalytics.ParameterCurrency, currency ?? "-")
			};

			FirebaseAnalytics.LogEvent ("purchase_validated", parameters);
        } catch (Exception e) {
            Debug.LogError("PurchaseValidated Error: " + e.Message);
        }
	}

	public void ClickPromotion(bool promoButtonClicked, string conversionProduct) {
        try {
			// The flag only picks the item-list category; the checkout step sent is always 1.
			string category = promoButtonClicked ? "Promotion" : "GemPackage";

			Parameter[] parameters = new Parameter[] {
				new Parameter (FirebaseAnalytics.ParameterCheckoutStep, 1), //Step 1
				new Parameter (FirebaseAnalytics.ParameterCheckoutOption, conversionProduct ?? "None") //Item Category
			};

			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventCheckoutProgress, parameters);
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventViewItemList, FirebaseAnalytics.ParameterItemCategory, category);
			// Firebase got the "None" fallback inline above; Answers needs it explicitly.
			conversionProduct = conversionProduct != null ? conversionProduct : "None";
			Debug.Log("AddToCart " + category + ": " + conversionProduct);
			Answers.LogAddToCart(null, null, conversionProduct, category);
        } catch (Exception e) {
            Debug.LogError("ClickPromotion Error: " + e.Message);
        }
	}

	/// param promotionProduct: could be something like audiomultiplier_75|premium10 64
	public void ClickBuyPromotionButton(string promotionProduct) {
        try {
			Debug.Log("TrackingManager.ClickBuyPromotionButton: " + promotionProduct);
			// The whole product string, including any '|' parts, is sent unsplit as a single
			// parameter.
			Parameter[] parameters = new Parameter[] {
				new Parameter ("promotion", promotionProduct) //which means "purchased product"
			};
					
			FirebaseAnalytics.LogEvent ("click_buy_promotion", parameters);
			TrackFacebookEvent("click_buy_promotion", new Dictionary<string, object>() { { "promotion", promotionProduct } });
        } catch (Exception e) {
            Debug.LogError("ClickBuyPromotionButton Error: " + e.Message);
        }
	}

	public void TutorialStart() {
        try {
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventTutorialBegin);
			TrackFacebookEvent(FirebaseAnalytics.EventTutorialBegin);
        } catch (Exception e) {
            Debug.LogError("TutorialStart Error: " + e.Message);
        }
	}

	public void TutorialEnd() {
        try {
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventTutorialComplete);
			TrackFacebookEvent(FirebaseAnalytics.EventTutorialComplete);
        } catch (Exception e) {
            Debug.LogError("TutorialEnd Error: " + e.Message);
        }
	}

	public void StartEvent(string eventName) {
        try {
			FirebaseAnalytics.SetUserProperty ("LastEvent", eventName);
        } catch (Exception e) {
            Debug.LogError("StartEvent Error: " + e.Message);
        }
	}

	public void SetPremiumBucket(string bucket) {
        try {
			Debug.Log ("Set new bucket " + bucket);
			FirebaseAnalytics.SetUserProperty("UserBucket", bucket);
			// Queues the bucket as custom data under the UserBucketSet event through
			// Tracking.Manager before the event is sent, so TrackEvent can forward it as a
			// dimension.
			Tracking.Manager.SetCustomData(Tracking.Events.UserBucketSet.ToString(), Tracking.CustomDimensions.UserBucket.ToString(), bucket);
			TrackEvent (Tracking.Events.UserBucketSet.ToString(), Tracking.EventCategories.Monetization.ToString(), bucket);
        } catch (Exception e) {
            Debug.LogError("SetPremiumBucket Error: " + e.Message);
        }
	}

	/** Properties Tracking **/
	public void SetUserProperty(string prop, string v) {
        try {
			FirebaseAnalytics.SetUserProperty (prop, v);
        } catch (Exception e) {
            Debug.LogError("SetUserProperty Error: " + e.Message);
        }
	}

	public void SetPromoState(int s) {
        try {
			FirebaseAnalytics.SetUserProperty ("PromoState", s.ToString ());
			// The state is stored as an int, which TrackEvent converts to a long Firebase
			// parameter.
			Tracking.Manager.SetCustomData(Tracking.Events.PromoStateSet.ToString(), Tracking.CustomDimensions.PromoState.ToString(), s);
			TrackEvent (Tracking.Events.PromoStateSet.ToString(), Tracking.EventCategories.Monetization.ToString());
        } catch (Exception e) {
            Debug.LogError("SetPromoState Error: " + e.Message);
        }
	}

	/// <summary>
	/// Only logs the event to Firebase, Answers and Facebook; it neither reads nor changes the
	/// ten-cent counter in PlayerPrefs.
	/// </summary>
	public void TrackTenCentRevenue() {
        try {
			FirebaseAnalytics.LogEvent (Tracking.Events.TenCentRevenue.ToString ());
			Answers.LogCustom(Tracking.Events.TenCentRevenue.ToString(), null);
			TrackFacebookEvent(Tracking.Events.TenCentRevenue.ToString());
        } catch (Exception e) {
            Debug.LogError("TrackTenCentRevenue Error: " + e.Message);
        }
	}

	private static int GetAdsNeededForTenCentRevenue()
	{
		// CPM is revenue in dollars per 1000 impressions. A missing remote value reads as 0 and
		// falls back to 100 ads.
		double averageMediationCpm = Constants.Instance.GetRemoteDouble ("CPM", async: true);
		if (averageMediationCpm == 0d)
		{
			// 1000 impressions to receive 1 USD in revenue
			return 100;
		}

		double expectedRevenuePerVideo = averageMediationCpm / 1000d;
		double requiredImpressions = 0.1 / expectedRevenuePerVideo;
		// Example: CPM 3.0 gives 0.003 per video, 0.1 / 0.003 = 33.3, rounded up to 34 videos per
		// ten cents.
		return (int)Math.Ceiling (requiredImpressions);
	}

	private bool isFirstDay() {
		// Compares the unbiased time against 86400 seconds, which is 24 hours.
		return UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds < 24.0 * 3600.0;
	}

	/// <summary>
	/// Meant to be called every frame. Elapsed time and the step index are kept in PlayerPrefs so
	/// they carry over between sessions, and at most one step event fires per call.
	/// </summary>
	public void UpdateFirstDayTracking() {
		// Stops for good once all 40 steps are sent, or once isFirstDay turns false.
		if (firstDayTimeIndex < FIRST_DAY_TRACKING_STEPS.Length && isFirstDay ()) {
			int trackStep = FIRST_DAY_TRACKING_STEPS [firstDayTimeIndex];
			float elapsedTime = PlayerPrefs.GetFloat ("FirstDayElapsedTime");
			elapsedTime += Time.deltaTime;
			// Step 0 fires on the first call with positive elapsed time. If several steps are
			// passed at once, they fire one per call on the following frames.
			if (elapsedTime > trackStep) {
				// "D4" pads with zeros. Example: step 90 gives "FirstSessionStep0090".
				string eventName = "FirstSessionStep" + trackStep.ToString ("D4");
				TrackEvent (eventName);
				Debug.Log ("FirstDayTracking " + eventName);
				firstDayTimeIndex = firstDayTimeIndex + 1;
				PlayerPrefs.SetInt ("FirstDayTimeIndex", firstDayTimeIndex);
			}
			// Saved every call, even without a step, so time keeps adding up across sessions.
			PlayerPrefs.SetFloat ("FirstDayElapsedTime", elapsedTime);
		}
	}

	public void TrackFirstAdAvailable(float timeSinceLoad) {
		// The data is attached before TrackEvent reads it. It stays for later events of this name,
		// where the next call overwrites it.
		SetCustomData ("first_ad_available", "time_since_start", timeSinceLoad);
		TrackEvent ("first_ad_available");
		Debug.Log ("First ad available after " + timeSinceLoad);

		Dictionary<string,object> data = new Dictionary<string, object> ();
		data ["time_since_start"] = timeSinceLoad;
		Answers.LogCustom ("first_ad_available", data);
	}

	/// <summary>
	/// Facebook callback
	/// </summary>
	private void OnFacebookInitialized()
	{
		// Check Facebook is initialized
		if (FB.IsInitialized) {
			// Activate Facebook app
			FB.ActivateApp();

			isFacebookInitialized = true;
		} else {
			// Facebook init error
			// Oops! The Facebook SDK did not finish initializing before this method was called.
			Debug.LogError("Error while initializing Facebook SDK.");
		}
	}
}
