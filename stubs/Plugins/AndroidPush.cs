// Stand-in for the device's push notification service (Android plugin): a local token, no notifications.
using System;
using UnityEngine;

public class AndroidPush : IClientPushNotifications
{
	private readonly string m_token = "local-push-" + Guid.NewGuid().ToString("N");

	public void Update()
	{
	}

	public void CancelNotifications()
	{
		Console.WriteLine("AndroidPush: notifications cancelled");
	}

	public string GetToken()
	{
		return m_token;
	}

	// Device-independent pixels (160 dpi) to real pixels.
	public float GetRealPixels(float _dp)
	{
		return _dp * Screen.dpi / 160f;
	}
}
