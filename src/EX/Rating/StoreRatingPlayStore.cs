/*
 * Opens the Play Store details page for the package id given at construction; the URI is built
 * once and reused on every Open.
 */
using UnityEngine;

namespace EX.Rating
{
	public class StoreRatingPlayStore : IStoreRating
	{
		private readonly string m_storeUrl;

		public StoreRatingPlayStore(string _id)
		{
			this.m_storeUrl = "market://details?id=" + _id;
		}

		#region IStoreRating implementation

		public void Open()
		{
			Application.OpenURL(this.m_storeUrl);
		}

		#endregion
	}
}
