/*
 * Wraps the AndroidNative banner calls: the constructor sets up the ad unit and a banner, and
 * ShowBanner and HideBanner track its visibility in two flags.
 */
using UnityEngine;

namespace Ads
{
		public class AdsBase
		{
				private bool m_bannerVisible;
				private bool m_firstBannerShow = true;

				public AdsBase ()
				{
						AndroidNative.InitMobileAd("YOUR_ADMOB_AD_UNIT_ID");
						AndroidNative.CreateBannerAd(17, 5, 0);
				}

				public bool IsBannerVisible
				{
						get { return m_bannerVisible; }
				}

				public bool ShowBanner()
				{
						if (!m_bannerVisible)
						{
								AndroidNative.ShowAd(0);
								// Refreshes only on shows after a HideBanner call has cleared
								// m_firstBannerShow.
								if (!m_firstBannerShow) AndroidNative.RefreshAd(0);
								m_bannerVisible = true;
						}
						return true;
				}

				public void HideBanner()
				{
						AndroidNative.HideAd(0);
						m_firstBannerShow = false;
						m_bannerVisible = false;
				}
		}
}
