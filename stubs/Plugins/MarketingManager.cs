// Stand-in for Reign's marketing API (BlackBerry 10 store page): opening the review page prints it.
using System;

namespace Reign
{
	public class MarketingDesc
	{
		public string BB10_AppID;
	}

	public static class MarketingManager
	{
		public static void OpenStoreForReview(MarketingDesc _desc)
		{
			Console.WriteLine("Store: review page of app " + _desc.BB10_AppID);
		}
	}
}
