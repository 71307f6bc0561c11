/*
 * Shows a native rate-us popup at most once per instance and stores the user's answer in the
 * settings file when the popup completes.
 */
using UnityEngine;

namespace EX.Rating
{
	public class StoreRatingIOS : IStoreRating
	{
		private readonly string m_storeUrl;
		private readonly SettingsFile m_settings;
		private bool m_openedInThisSession = false;

		public StoreRatingIOS(SettingsFile _settings)
		{
			this.m_settings = _settings;
		}

		#region IStoreRating implementation

		public void Open()
		{
			if(this.m_openedInThisSession) {
				return;
			}
			// Set before the popup is created, so a failed creation is not retried in this
			// session.
			this.m_openedInThisSession = true;
			IOSRateUsPopUp popup = IOSRateUsPopUp.Create();
			if(popup)
			{
				popup.addEventListener("complete", this.OnRatePopUpClose);
			}
		}

		#endregion

		private void OnRatePopUpClose(CEvent _e)
		{
			IOSRateUsPopUp pop = _e.dispatcher as IOSRateUsPopUp;
			if (pop != null)
			{
				pop.removeEventListener("complete", this.OnRatePopUpClose);
				IOSDialogResult result = (IOSDialogResult)_e.data;
				// Only a remind answer leaves AskedRating false, so the user is asked again later;
				// OpenedRating is true only for RATED.
				m_settings.AskedRating = (result != IOSDialogResult.REMIND);
				m_settings.OpenedRating = (result == IOSDialogResult.RATED);
			}
		}
	}
}
