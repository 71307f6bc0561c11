// Stand-in for the iOS plugin's rating popup: Create prints it; nobody answers it here.
using System;

public enum IOSDialogResult
{
	RATED,
	REMIND
}

public class IOSRateUsPopUp : EventDispatcher
{
	public static IOSRateUsPopUp Create()
	{
		Console.WriteLine("iOS: rate us popup");
		return new IOSRateUsPopUp();
	}
}
