/*
 * Runs this app's fragment navigation and forwards system results to subscribers as events.
 * RequestNavigationTo builds and commits one fragment transaction per call. It picks either
 * shared-element transitions or slide or fade animations, and can pop the whole back stack first.
 * Back requests, from the system or from RequestReturnNavigation, go through the nested
 * BackPressedCallback, which reaches the fragment manager through the static CurrentActivity set
 * in OnResume and cleared in OnStop. Permission and contact-picker results are turned into events.
 * Keyboard visibility is inferred in global-layout callbacks by comparing the content view's size
 * with a baseline kept in static fields.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Transitions;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Activity;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using PririFen.Droid.Code.Components;
using PririFen.Droid.Code.Highlights.Fragments;
using PririFen.Droid.Code.Notifications;
using PririFen.Droid.Code.Order.Fragments;
using PririFen.Droid.Code.JalreMex.Fragments;
using Unified.Droid.Utils;

namespace PririFen.Droid.Code
{
	public class Activity : AppCompatActivity
	{
		/// <summary>
		/// Request codes that OnRequestPermissionsResult switches on to decide which event to
		/// raise. They are case labels in the same switch as
		/// LocationUtils.LocationPermissionRequestCode, so all three must differ.
		/// </summary>
		public const int READ_WRITE_REQUEST_CODE = 1;
		public const int READ_CONTACTS_REQUEST_CODE = 2;

		/// <summary>
		/// OnActivityResult reads the returned Intent as a picked contact only for this code, so
		/// whatever starts the contact picker must pass it.
		/// </summary>
		public const int REQUEST_CONTACT_CODE = 3;

		/// <summary>
		/// Each permission event carries true only when the result array shows every permission
		/// checked for that request as granted.
		/// </summary>
		public event EventHandler<bool> LocationPermissionRequested;
		public event EventHandler<bool> ReadWritePermissionRequested;
		public event EventHandler<bool> ReadContactsPermissionRequested;

		public event EventHandler<ContactData> ContactPicked;

		public event EventHandler BackPressed;

		/// <summary>
		/// Baseline size of the content view without a keyboard. It is static and so shared by
		/// every instance, and OnCreate resets it to zero so the next layout pass records a fresh
		/// baseline.
		/// </summary>
		private static int MeasuredWidth;
		private static int MeasuredHeight;

		/// <summary>
		/// Set in OnResume and cleared in OnStop only if it still points to this instance, so an
		/// older activity stopping does not clear a newer one that already resumed.
		/// </summary>
		public static Activity CurrentActivity { get; set; }

		/// <summary>
		/// True only while RequestNavigationTo pops the back stack for clearStack, so fragments can
		/// tell a stack clear from an ordinary return.
		/// </summary>
		public bool ClearingStack { get; private set; }

		/// <summary>
		/// Registered with OnBackPressedDispatcher in OnCreate. RequestReturnNavigation also calls
		/// it directly, so header back taps follow the same rules as the system back button.
		/// </summary>
		private BackPressedCallback BackPressedCall { get; set; }

		/// <summary>
		/// Returns false only for a null fragment; otherwise it commits one transaction and returns
		/// true.
		/// </summary>
		public bool RequestNavigationTo(Fragment fragment, int? containerID = null, bool replace = true, TransitionAnimation transitionAnimation = TransitionAnimation.SlideRight, bool clearStack = false, bool addToBackStack = true, View sharedElement = null)
		{
			if (fragment == null)
			{
				return false;
			}

			var transaction = SupportFragmentManager.BeginTransaction();

			//Set the current visible fragment transitions
			var currentVisibleFragment = SupportFragmentManager.Fragments.FirstOrDefault(query => query.IsVisible) as Fragment;

			// With a shared element, the new fragment gets the shared enter transition and the
			// fade-out as its return transition, and the visible fragment gets the matching pair,
			// so popping back plays the element transition in reverse. Custom slide or fade
			// animations are not set in this branch.
			if (sharedElement != null)
			{
				var sharedEnterTransition = TransitionInflater.From(this).InflateTransition(Resource.Transition.shared_element_transition);
				var sharedExitTransition = TransitionInflater.From(this).InflateTransition(Resource.Transition.fade_out_transition);

				fragment.SharedElementEnterTransition = sharedEnterTransition;
				fragment.ReturnTransition = sharedExitTransition;

				if (currentVisibleFragment != null)
				{
					currentVisibleFragment.SharedElementReturnTransition = sharedEnterTransition;
					currentVisibleFragment.ExitTransition = sharedExitTransition;
				}

				// The element's TransitionName is the target name, so the destination layout needs
				// a view with the same transition name.
				transaction = transaction.AddSharedElement(sharedElement, sharedElement.TransitionName);
			}
			else
			{
				// Clears transitions left on the visible fragment by an earlier shared-element
				// navigation, so they do not run alongside the custom animations.
				if (currentVisibleFragment != null)
				{
					currentVisibleFragment.SharedElementReturnTransition = null;
					currentVisibleFragment.ExitTransition = null;
				}

				// The slide cases keep the old fragment still while the new one slides in, and
				// slide the new one back out on pop. FadeIn sets only enter and exit, so pops get
				// no custom animation. None matches no case and sets nothing.
				switch (transitionAnimation)
				{
					case TransitionAnimation.SlideRight:
						transaction = transaction.SetCustomAnimations(Resource.Animator.SlideInFromRight, Resource.Animator.KeepStill,
							Resource.Animator.KeepStill, Resource.Animator.SlideOutToRight);
						break;
					case TransitionAnimation.SlideBottom:
						transaction = transaction.SetCustomAnimations(Resource.Animator.SlideInFromBottom, Resource.Animator.KeepStill,
							Resource.Animator.KeepStill, Resource.Animator.SlideOutToBottom);
						break;
					case TransitionAnimation.FadeIn:
						transaction = transaction.SetCustomAnimations(Resource.Animator.fade_in, Resource.Animator.fade_out);
						break;
				}
			}

			// Defaults to the activity's Frame container.
			if (!containerID.HasValue)
			{
				containerID = Resource.Id.Frame;
			}

			// Pops synchronously, one entry per pass, until the stack is empty. This runs before
			// the pending transaction commits, so the new fragment becomes the only entry.
			if (clearStack)
			{
				ClearingStack = true;

				while (SupportFragmentManager.BackStackEntryCount > 0)
				{
					SupportFragmentManager.PopBackStackImmediate();
				}

				ClearingStack = false;
			}

			if (replace)
			{
				// The tag is the fragment's type name, which the back callback compares with
				// nameof(StorePaymentMethodsFragment).
				transaction = transaction.Replace(containerID.Value, fragment, fragment.GetType().Name);
			}
			else
			{
				transaction = transaction.Add(containerID.Value, fragment, fragment.GetType().Name);
			}

			if (addToBackStack)
			{
				// The entry name is the current tick count in hex, a dot, then the type name.
				// Repeated navigations to the same type therefore get distinct names.
				transaction = transaction.AddToBackStack(DateTime.Now.Ticks.ToString("x") + "." + fragment.GetType().Name);
			}

			// Commit is asynchronous, so the fragment is attached on a later main-loop pass, not
			// when this method returns.
			transaction.Commit();

			return true;
		}

		/// <summary>
		/// With an empty back stack the activity finishes. forceReturn pops one entry at once and
		/// skips the callback's checks; otherwise the back callback decides.
		/// </summary>
		public void RequestReturnNavigation(bool forceReturn = false)
		{
			if (SupportFragmentManager.BackStackEntryCount <= 0)
			{
				Finish();
				return;
			}

			if (forceReturn)
			{
				SupportFragmentManager.PopBackStackImmediate();
				return;
			}

			BackPressedCall?.HandleOnBackPressed();
		}

		/// <summary>
		/// A pending challenge notification wins: it opens the wall-of-fame screen with default
		/// options, so clearStack has no effect there, and the notification is cleared so it is
		/// handled once. After that, a set highlight opens HighlightFragment, and otherwise
		/// JalreMexFragment opens.
		/// </summary>
		public void StartMainApp(bool clearStack = true)
		{
			if (NotificationObject.PendingNotification?.ChallengeID != null)
			{
				RequestNavigationTo(new Code.Challenges.Fragments.WallOfFameFragment(NotificationObject.PendingNotification.ChallengeID.Value));
				NotificationObject.PendingNotification = null;
				return;
			}

			if (HighlightFragment.Highlight != null)
			{
				RequestNavigationTo(new HighlightFragment(), clearStack: clearStack);
				return;
			}

			RequestNavigationTo(new JalreMexFragment(), clearStack: clearStack);
		}

		public void SetBackgroundResource(int resourceID)
		{
			if (resourceID <= 0)
			{
				return;
			}

			FindViewById(Resource.Id.Root);
		}

		/// <summary>
		/// Returns true only when the soft keyboard was hidden. It returns false when nothing has
		/// focus, when there is no input manager, or after a logged exception.
		/// </summary>
		public bool CloseKeyboard()
		{
			try
			{
				var systemService = GetSystemService(InputMethodService);
				var inputMethodManager = systemService as InputMethodManager;

				if (inputMethodManager == null || CurrentFocus == null)
				{
					return false;
				}

				return inputMethodManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
			}
			catch (Exception exception)
			{
				exception.LogException();
			}

			return false;
		}

		/// <summary>
		/// GetPackageInfo throws when the package is not found; that exception is logged and mapped
		/// to false.
		/// </summary>
		public bool IsPackageInstalled(string packageName)
		{
			try
			{
				var packageInfo = PackageManager.GetPackageInfo(packageName, 0);
				return true;
			}
			catch (Exception exception)
			{
				exception.LogException();
				return false;
			}
		}

		/// <summary>
		/// True only if both storage permissions are granted.
		/// </summary>
		public bool HasReadWritePermission()
		{
			return ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Android.Content.PM.Permission.Granted
				   && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted;
		}

		public void RequestReadWritePermission()
		{
			ActivityCompat.RequestPermissions(this, new[]
			{
				Android.Manifest.Permission.ReadExternalStorage,
				Android.Manifest.Permission.WriteExternalStorage,
			}, READ_WRITE_REQUEST_CODE);
		}

		public bool HasReadContactsPermission()
		{
			return ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadContacts) == Android.Content.PM.Permission.Granted;
		}

		public void RequestReadContactsPermission()
		{
			ActivityCompat.RequestPermissions(this, new[]
			{
				Android.Manifest.Permission.ReadContacts,
			}, READ_CONTACTS_REQUEST_CODE);
		}

		private void KeyboardVisibilityChangedEvent(object sender, Activity.KeyboardVisibilityEventArgs e)
		{

		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Zero makes the first layout pass take the current content size as the no-keyboard
			// baseline.
			MeasuredWidth = 0;
			MeasuredHeight = 0;

			// Removing before adding keeps one handler per observer if this runs again. The decor
			// view and the content view both feed the same handler.
			Window.DecorView.ViewTreeObserver.GlobalLayout -= ViewTreeObserverGlobalLayoutEvent;
			Window.DecorView.ViewTreeObserver.GlobalLayout += ViewTreeObserverGlobalLayoutEvent;

			// Android hack
			var rootView = (FindViewById(global::Android.Resource.Id.Content) as ViewGroup) as View;
			rootView.ViewTreeObserver.GlobalLayout -= ViewTreeObserverGlobalLayoutEvent;
			rootView.ViewTreeObserver.GlobalLayout += ViewTreeObserverGlobalLayoutEvent;

			// Enabled from the start. It is registered with this activity as lifecycle owner, so
			// the dispatcher drops it when the activity is destroyed.
			BackPressedCall = new BackPressedCallback(true);
			OnBackPressedDispatcher.AddCallback(this, BackPressedCall);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Also hooks the content view's first child when there is one; the -=/+= pairs avoid
			// duplicate handlers across repeated starts.
			var viewGroup = FindViewById(Android.Resource.Id.Content) as ViewGroup;
			var firstChild = viewGroup.GetChildAt(0);

			if (firstChild != null)
			{
				firstChild.ViewTreeObserver.GlobalLayout -= ViewTreeObserverGlobalLayoutEvent;
				firstChild.ViewTreeObserver.GlobalLayout += ViewTreeObserverGlobalLayoutEvent;
			}

			KeyboardVisibilityChanged -= KeyboardVisibilityChangedEvent;
			KeyboardVisibilityChanged += KeyboardVisibilityChangedEvent;
		}

		protected override void OnResume()
		{
			base.OnResume();

			// The resumed instance becomes the one the static back callback uses.
			CurrentActivity = this;

			// Android hack: Immersive fullscreen
			Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
			// Applied on every resume, together with the fullscreen flag set just above.
			Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
		}

		/// <summary>
		/// Finds each permission by name in the returned array, not by position. A missing name, or
		/// an empty grantResults as on a cancelled request, counts as denied.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
		{
			bool granted = false;
			int index = -1;

			switch (requestCode)
			{
				case READ_WRITE_REQUEST_CODE:
					index = Array.IndexOf(permissions, Android.Manifest.Permission.ReadExternalStorage);
					bool granted_read = false;
					if (index >= 0 && index < grantResults.Length && grantResults[index] == global::Android.Content.PM.Permission.Granted)
						granted_read = true;
					index = Array.IndexOf(permissions, Android.Manifest.Permission.WriteExternalStorage);
					bool granted_write = false;
					if (index >= 0 && index < grantResults.Length && grantResults[index] == global::Android.Content.PM.Permission.Granted)
						granted_write = true;
					// Read-write counts as granted only if both storage permissions were granted.
					granted = granted_read && granted_write;
					ReadWritePermissionRequested?.Invoke(this, granted);
					break;

				case READ_CONTACTS_REQUEST_CODE:
					index = Array.IndexOf(permissions, Android.Manifest.Permission.ReadContacts);
					if (index >= 0)
					{
						granted = index < grantResults.Length && grantResults[index] == global::Android.Content.PM.Permission.Granted;
					}
					ReadContactsPermissionRequested?.Invoke(this, granted);
					break;
				// Location results first go to LocationUtils, then the event reports granted from
				// fine location alone.
				case LocationUtils.LocationPermissionRequestCode:
					LocationUtils.HandlePermissionRequestResult(requestCode, permissions, grantResults);
					index = Array.IndexOf(permissions, Android.Manifest.Permission.AccessFineLocation);
					if (index >= 0)
					{
						granted = index < grantResults.Length && grantResults[index] == global::Android.Content.PM.Permission.Granted;
					}

					LocationPermissionRequested?.Invoke(this, granted);
					break;
			}

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Only successful results are handled; a cancelled pick raises nothing.
			if (resultCode != Android.App.Result.Ok)
			{
				return;
			}

			if (requestCode == REQUEST_CONTACT_CODE)
			{
				var contact = data.Data;

				var projections = new[]
				{
					ContactsContract.Contacts.InterfaceConsts.DisplayNamePrimary,
					ContactsContract.CommonDataKinds.Phone.Number
				};

				// Only the first row of the picked contact URI is read, for display name and phone
				// number.
				var cursor = ContentResolver.Query(contact, projections, null, null, null);

				try
				{
					// An empty result returns early, and the finally block still closes the
					// cursor.
					if (cursor.Count == 0)
					{
						return;
					}

					cursor.MoveToFirst();
					// If either column read fails, the catch below swallows it and ContactPicked
					// is not raised.
					var nameIndex = cursor.GetColumnIndex(ContactsContract.Contacts.InterfaceConsts.DisplayNamePrimary);
					var name = cursor.GetString(nameIndex);

					var numberIndex = cursor.GetColumnIndex(ContactsContract.CommonDataKinds.Phone.Number);
					var number = cursor.GetString(numberIndex);

					ContactPicked?.Invoke(this, new ContactData()
					{
						Name = name,
						PhoneNumber = number,
					});
				}
				catch (Exception)
				{
					// Failed to read contact
				}
				finally
				{
					cursor.Close();
				}
			}
		}

		protected override void OnStop()
		{
			base.OnStop();

			if (CurrentActivity == this)
			{
				CurrentActivity = null;
			}
		}

		/// <summary>
		/// Decides what back does. It ignores back while the visible fragment shows its loading
		/// view, and finishes the activity at one or fewer back stack entries. It asks for
		/// confirmation when leaving a paid store payment screen, and otherwise raises BackPressed
		/// and lets the default back handling pop.
		/// </summary>
		private class BackPressedCallback : OnBackPressedCallback
		{
			public BackPressedCallback(bool enabled) : base(enabled)
			{
			}

			public override void HandleOnBackPressed()
			{
				if (CurrentActivity == null)
				{
					return;
				}

				var currentFragment = CurrentActivity.SupportFragmentManager?.Fragments?.FirstOrDefault(query => query.IsVisible) as Fragment;

				if (currentFragment?.LoadingComponent?.IsVisible == true)
				{
					return;
				}

				// The first screen is also added to the back stack, so popping the last entry
				// would leave an empty container; the activity finishes instead.
				if (CurrentActivity.SupportFragmentManager?.BackStackEntryCount <= 1)
				{
					CurrentActivity.Finish();
					return;
				}

				// Choosing yes deletes the current cart, if any, and opens OrderFragment. The back
				// press itself is consumed either way.
				if (currentFragment?.Tag == nameof(StorePaymentMethodsFragment) && StorePaymentMethodsFragment.OrderPaid)
				{
					// Declared as null first so the yes handler can capture the variable and
					// dismiss its own dialog.
					AlertDialogMessage pendingOrdersDialog = null;
					pendingOrdersDialog = new AlertDialogMessage(CurrentActivity, CurrentActivity.GetString(Resource.String.warning), CurrentActivity.GetString(Resource.String.payment_methods_dialog_pending_orders_message),
						DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable, null, CurrentActivity.GetString(Resource.String.yes), (c, e) =>
					{
						pendingOrdersDialog.Dismiss();

						if (DroidManager.Instance.CurrentCart != null)
						{
							DroidManager.Instance.DeleteCart(DroidManager.Instance.CurrentCart.StoreId);
						}

						CurrentActivity.RequestNavigationTo(new OrderFragment());
					}, CurrentActivity.GetString(Resource.String.no));
					pendingOrdersDialog.Show();
					return;
				}

				// Subscribers are notified before the pop, while the current screen is still in
				// place.
				CurrentActivity.BackPressed?.Invoke(this, EventArgs.Empty);

				// Android really?
				Enabled = false;
				// Disabling this callback during the re-dispatch lets the dispatcher fall through
				// to the fragment manager's default handling, which pops the back stack. Without
				// it, the dispatcher would call this method again. It is re-enabled afterwards for
				// the next press.
				CurrentActivity.OnBackPressedDispatcher?.OnBackPressed();
				Enabled = true;
			}
		}

		public enum TransitionAnimation
		{
			None,
			SlideRight,
			SlideBottom,
			FadeIn
		}

		public class ContactData
		{
			public string Name { get; set; }
			public string PhoneNumber { get; set; }
		}

		public event EventHandler<KeyboardVisibilityEventArgs> KeyboardVisibilityChanged;

		private bool _keyboardVisible;

		/// <summary>
		/// The setter raises the event only on a change. SuggestedBottomMargin is the baseline
		/// height minus the current content height: for example, a 2000 baseline and 1200 with the
		/// keyboard shown gives 800.
		/// </summary>
		public bool KeyboardVisible
		{
			get { return _keyboardVisible; }
			private set
			{
				if (value == _keyboardVisible)
				{
					return;
				}

				_keyboardVisible = value;

				var viewGroup = FindViewById(global::Android.Resource.Id.Content) as ViewGroup;

				var bottomMargin = MeasuredHeight - viewGroup.MeasuredHeight;
				KeyboardVisibilityChanged?.Invoke(this, new KeyboardVisibilityEventArgs(_keyboardVisible, bottomMargin));
			}
		}

		/// <summary>
		/// A zero baseline or a width change, such as rotation, resets the baseline to the current
		/// size, so only a height change at the same width counts as a visible keyboard. For
		/// example, a baseline of 1080x2000 and a current size of 1080x1200 gives visible, while
		/// rotating to 2000x1080 re-baselines and gives hidden.
		/// </summary>
		private void ViewTreeObserverGlobalLayoutEvent(object sender, EventArgs e)
		{
			var viewGroup = FindViewById(global::Android.Resource.Id.Content) as ViewGroup;

			if (MeasuredWidth == 0 || MeasuredWidth != viewGroup.MeasuredWidth)
			{
				MeasuredWidth = viewGroup.MeasuredWidth;
				MeasuredHeight = viewGroup.MeasuredHeight;
			}

			// Covers a first pass where the width was measured but the height was still zero.
			if (MeasuredHeight == 0)
			{
				MeasuredHeight = viewGroup.MeasuredHeight;
			}

			var visible = false;

			if (MeasuredWidth != viewGroup.MeasuredWidth || MeasuredHeight != viewGroup.MeasuredHeight)
			{
				visible = true;
			}

			KeyboardVisible = visible;
		}

		/// <summary>
		/// Sent with KeyboardVisibilityChanged: the new visibility and the height lost to the
		/// keyboard, which is 0 when it is hidden.
		/// </summary>
		public class KeyboardVisibilityEventArgs : EventArgs
		{
			public bool IsKeyboardVisible { get; private set; }
			public int SuggestedBottomMargin { get; private set; }

			public KeyboardVisibilityEventArgs(bool isVisible, int suggestedBottomMargin)
			{
				IsKeyboardVisible = isVisible;
				SuggestedBottomMargin = suggestedBottomMargin;
			}
		}
	}
}
