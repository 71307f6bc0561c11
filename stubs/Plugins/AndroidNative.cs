// Stand-in for the Android Native plugin's banner ads (AdMob): prints what it does.
using System;

public static class AndroidNative
{
	public static void InitMobileAd(string _adUnitId)
	{
		Console.WriteLine("Ads: init " + _adUnitId);
	}

	public static void CreateBannerAd(int _gravity, int _size, int _id)
	{
		Console.WriteLine("Ads: create banner " + _id + " (gravity " + _gravity + ", size " + _size + ")");
	}

	public static void ShowAd(int _id)
	{
		Console.WriteLine("Ads: show banner " + _id);
	}

	public static void RefreshAd(int _id)
	{
		Console.WriteLine("Ads: refresh banner " + _id);
	}

	public static void HideAd(int _id)
	{
		Console.WriteLine("Ads: hide banner " + _id);
	}
}
