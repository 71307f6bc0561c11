/*
 * Opens the store review page for the app id given at construction, passing a marketing
 * description that holds only that id.
 */
using Reign;

namespace EX.Rating
{
	public class StoreRatingBB10 : IStoreRating 
	{
		private readonly string m_appId;
		
		public StoreRatingBB10(string _appId)
		{
			this.m_appId = _appId;
		}
		
		public void Open() 
		{
			MarketingDesc desc = new MarketingDesc();
			desc.BB10_AppID = this.m_appId;
			MarketingManager.OpenStoreForReview(desc);
		}
	}
}
