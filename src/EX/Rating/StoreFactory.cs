namespace EX.Rating
{
	public static class StoreFactory
	{
		public static IStoreRating Create(string _androidId, string _bbAppId, SettingsFile _settings)
		{
#if UNITY_IOS
			return new StoreRatingIOS(_settings);
#elif UNITY_BLACKBERRY
			return new StoreRatingBB10(_bbAppId);
#elif UNITY_ANDROID
			return new StoreRatingPlayStore(_androidId);
#else
			return null;
#endif
		}
	}
}
