// The game's interface to the device's push service (AndroidPush implements it); it sits here, not in
// src/, so that the plugin stand-ins need no reference back to the game.
public interface IClientPushNotifications
{
	void Update();
	void CancelNotifications();
	string GetToken();
	float GetRealPixels(float _dp);
}
