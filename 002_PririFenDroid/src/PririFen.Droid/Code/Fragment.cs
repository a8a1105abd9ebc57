/*
 * Base fragment that passes navigation, back and UI-thread calls on to the hosting Activity and
 * wires the shared header, footer and loading components into its view. Header back taps go
 * through RequestReturnNavigation and so through the activity's back callback. Footer items open
 * top-level screens with a fade and a cleared stack. OnCreateAnimation raises slide-in screens
 * above the outgoing one while they animate.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Challenges.Fragments;
using PririFen.Droid.Code.Notifications.Fragments;
using PririFen.Droid.Code.Order.Fragments;
using PririFen.Droid.Code.Settings.Fragments;
using PririFen.Droid.Code.JalreMex.Fragments;
using Unified.Droid.Utils;
using AndroidX.Core.View;

namespace PririFen.Droid.Code
{
	using AndroidX.Fragment.App;
	using Android.OS;
	using PririFen.Droid.Code.Components;

	public class Fragment : AndroidX.Fragment.App.Fragment
	{
		/// <summary>
		/// Adds and removes go straight to the activity's event, which requires an attached
		/// fragment. A handler stays subscribed after this fragment leaves unless it is removed.
		/// </summary>
		public event EventHandler BackPressed
		{
			add => Activity.BackPressed += value;
			remove => Activity.BackPressed -= value;
		}

		/// <summary>
		/// Null when the fragment is detached or its host is not this app's Activity type.
		/// </summary>
		public Activity Activity => base.Activity as Activity;

		public bool ClearingStack => Activity.ClearingStack;

		public HeaderComponent HeaderComponent;
		public FooterComponent FooterComponent;

		private LoadingComponent _loadingComponent;
		/// <summary>
		/// Hooked lazily from the current View on first read, which the back callback does for the
		/// visible fragment. OnStart replaces it with a fresh hook.
		/// </summary>
		public LoadingComponent LoadingComponent
		{
			get
			{
				if (_loadingComponent == null)
				{
					_loadingComponent = LoadingComponent.Hook(View, null);
				}
				return _loadingComponent;
			}

			set { _loadingComponent = value; }
		}

		public bool RequestNavigationTo(Fragment fragment, int? containerID = null, bool replace = true, Activity.TransitionAnimation transitionAnimation = Activity.TransitionAnimation.SlideRight, bool clearStack = false, bool addToBackStack = true, View sharedElement = null)
		{
			return Activity.RequestNavigationTo(fragment, containerID, replace, transitionAnimation, clearStack, addToBackStack, sharedElement);
		}

		public void RequestReturnNavigation(bool forceReturn = false)
		{
			// A detached fragment has no activity to navigate with, so it returns without
			// navigating.
			if (Activity == null)
			{
				if (HeaderComponent != null)
				{
					HeaderComponent.BackTapped -= null;
				}
				return;
			}

			Activity.RequestReturnNavigation(forceReturn);
		}

		/// <summary>
		/// Does nothing when detached. Exceptions thrown by the action are logged instead of
		/// escaping on the UI thread.
		/// </summary>
		public void RunOnUIThread(Action action)
		{
			Activity?.RunOnUiThread(() =>
			{
				try
				{
					action?.Invoke();
				}
				catch (Exception exception)
				{
					exception.LogException();
				}
			});
		}

		/// <summary>
		/// Unhooks the previous header's handler before hooking the new one, so one tap cannot
		/// trigger two returns. It needs View, so it must run after the view is created.
		/// </summary>
		public void HookHeaderComponent(string title, bool preventScrollReset = false, bool showFilter = false)
		{
			if (HeaderComponent != null)
			{
				HeaderComponent.BackTapped -= HeaderComponentBackTappedEvent;
				HeaderComponent = null;
			}

			HeaderComponent = Components.HeaderComponent.Hook(View, null, preventScrollReset, showFilter);
			HeaderComponent.SetTitle(title);
			HeaderComponent.BackTapped += HeaderComponentBackTappedEvent;
		}

		/// <summary>
		/// Unhooks the previous footer's handler for the same reason before hooking the footer for
		/// the selected item.
		/// </summary>
		public void EnableFooterComponent(FooterComponent.NavigationItems navigationItem)
		{
			if (FooterComponent != null)
			{
				FooterComponent.NavigationItemClicked -= FooterComponentNavigationItemClickedEvent;
				FooterComponent = null;
			}

			FooterComponent = Components.FooterComponent.Hook(View, navigationItem);
			FooterComponent.NavigationItemClicked += FooterComponentNavigationItemClickedEvent;

		}

		private void HeaderComponentBackTappedEvent(object sender, EventArgs e)
		{
			RequestReturnNavigation();
		}

		private void FooterComponentNavigationItemClickedEvent(object sender, FooterComponent.NavigationItems e)
		{
			Fragment fragment = null;
			switch (e)
			{
				case FooterComponent.NavigationItems.Challenges:
					fragment = new ChallengesFragment();
					break;
				case FooterComponent.NavigationItems.Order:
					fragment = new OrderFragment();
					break;
				case FooterComponent.NavigationItems.JalreMex:
					fragment = new JalreMexFragment();
					break;
				case FooterComponent.NavigationItems.Notifications:
					fragment = new NotificationsFragment();
					break;
				case FooterComponent.NavigationItems.Settings:
					fragment = new SettingsFragment();
					break;
			}

			// Every footer tab resets the back stack and fades in. An unmatched item leaves
			// fragment null, which RequestNavigationTo rejects by returning false.
			RequestNavigationTo(fragment, transitionAnimation: Activity.TransitionAnimation.FadeIn, clearStack: true);
		}

		/// <summary>
		/// For slide-in animations, the entering view is lifted to translation Z 1 so it draws over
		/// the outgoing fragment, and its old Z is restored 100 ms after the animation ends. If
		/// loading fails, the exception is logged and null is returned.
		/// </summary>
		public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
		{
			Animation animation = null;

			try
			{
				animation = AnimationUtils.LoadAnimation(Activity, nextAnim);

				float initialTranslationZ = 0.0f;
				var view = View;

				if (view != null)
				{
					if (nextAnim == Resource.Animator.SlideInFromRight || nextAnim == Resource.Animator.SlideInFromBottom)
					{
						animation.AnimationStart += (c, e) =>
						{
							initialTranslationZ = ViewCompat.GetTranslationZ(view);
							ViewCompat.SetTranslationZ(view, 1);
						};

						animation.AnimationEnd += (c, e) =>
						{
							view.PostDelayed(() =>
							{
								ViewCompat.SetTranslationZ(view, initialTranslationZ);
							}, 100);
						};
					}
				}
			}
			catch (Exception exception)
			{
				exception.LogException();
			}

			return animation;
		}

		public override void OnStart()
		{
			base.OnStart();

			//Hook loading here just in case it lost reference on some resume or savedInstanceState
			LoadingComponent = Components.LoadingComponent.Hook(View);			
		}
	}
}
