/*
 * Scroll view exposing SwipeLeft and SwipeRight events that fire only when other code calls
 * OnSwipeLeft or OnSwipeRight, with null event arguments.
 */
using System;
using Xamarin.Forms;
using Ralrivel.MobilePro.Core;
using Xamarin.Essentials;
using Ralrivel.MobilePro.Utilities;

namespace Ralrivel.MobilePro.UI.Toolkit.CustomScrollView
{
	public class CustomScrollViewV10 : ScrollView
	{
		#region Events

		public event EventHandler SwipeLeft;
		public event EventHandler SwipeRight;

		#endregion

		#region Methods

		public void OnSwipeLeft()
		{
			SwipeLeft?.Invoke(this, null);
		}

		public void OnSwipeRight()
		{
			SwipeRight?.Invoke(this, null);
		}

		#endregion

		#region Constructors

		public CustomScrollViewV10()
		{
		}

		#endregion
	}
}
