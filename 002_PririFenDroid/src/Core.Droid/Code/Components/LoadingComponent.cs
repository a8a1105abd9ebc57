using System;
using Android.Views;
using Android.Widget;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code.Components {
	/// <summary>
	/// General loading component to hook to any view with a loading spinner
	/// </summary>
	public class LoadingComponent {
		private RelativeLayout LoadingView { get; set; }

		/// <summary>
		/// A component created without Hook has no view, so this reads false and ToggleLoading does
		/// nothing.
		/// </summary>
		public bool IsVisible => LoadingView?.Visibility == ViewStates.Visible;

		/// <summary>
		/// Hooks a loading component to a given view
		/// </summary>
		/// <param name="view">view to hook too</param>
		/// <param name="resourceId">componentId, if null uses default LoadingId</param>
		/// <returns>LoadingComponent instance or null</returns>
		public static LoadingComponent Hook(View view, int? resourceId = null) {
			RelativeLayout loadingView = null;
			resourceId ??= Resource.Id.Loading;
			// Lookup failures are logged, not rethrown; Hook then returns null, so callers must
			// check the result.
			try {
				loadingView = view.FindViewById<RelativeLayout>(resourceId.Value);
			}
			catch (Exception e) {
				LogUtils.LogException(e);
			}

			if (loadingView == null) {
				LogUtils.LogError("Unable to hook LoadingComponent");
				return null;
			}

			return new LoadingComponent() { LoadingView = loadingView };
		}

		/// <summary>
		/// Toggles loading on return of set parameter
		/// </summary>
		/// <param name="showLoading">truthy will show, falsy will hide</param>
		public void ToggleLoading(bool showLoading) {
			if (LoadingView == null) return;
			// Gone also removes the spinner from layout rather than just hiding it.
			LoadingView.Visibility = showLoading ? ViewStates.Visible : ViewStates.Gone;
		}
	}
}
