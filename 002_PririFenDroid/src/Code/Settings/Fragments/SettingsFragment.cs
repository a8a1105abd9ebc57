/*
 * Shows the settings tab. Each list button opens its own screen through RequestNavigationTo, and
 * the logout button asks for confirmation before signing the user out. OnCreateView inflates the
 * layout, and OnViewCreated sets the header, the subtitle and the footer item and wires every
 * click handler. Sign-out runs off the UI thread, and afterwards the phone-number login screen
 * opens with clearStack set.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.OS;

using PririFen.Droid.Code.Authentication.Fragments;
using PririFen.Droid.Code.Components;

namespace PririFen.Droid.Code.Settings.Fragments
{
    /// <summary>
    /// Settings tab: the personal data, preferences, payment methods, legal and account screens, and log out.
    /// </summary>
    public class SettingsFragment : Fragment
    {
        /// <summary>
        /// Each of these properties calls FindViewById on the fragment's View at every access, so
        /// they can only be used once OnCreateView has produced that view.
        /// </summary>
        private ListButton ProfileButton => View.FindViewById<ListButton>(Resource.Id.settings_profile);
        private ListButton BillingDataButton => View.FindViewById<ListButton>(Resource.Id.settings_billing_data);
        private ListButton EmailButton => View.FindViewById<ListButton>(Resource.Id.settings_email);
        private ListButton EmailPreferencesButton => View.FindViewById<ListButton>(Resource.Id.settings_email_preferences);
        private ListButton PaymentMethodsButton => View.FindViewById<ListButton>(Resource.Id.settings_payment_methods);
        private ListButton ChangePasswordButton => View.FindViewById<ListButton>(Resource.Id.settings_change_password);
        private ListButton ChangePhoneNumberButton => View.FindViewById<ListButton>(Resource.Id.settings_change_phone_number);
        private ListButton TermsButton => View.FindViewById<ListButton>(Resource.Id.settings_terms);
        private ListButton FaqButton => View.FindViewById<ListButton>(Resource.Id.settings_faq);
        private ListButton RecoverAccountButton => View.FindViewById<ListButton>(Resource.Id.settings_recover_account);
        private ListButton LogoutButton => View.FindViewById<ListButton>(Resource.Id.settings_logout);

        /// <summary>
        /// This is async void because it is started from a dialog callback. The loading overlay
        /// stays up while UserLogout runs on a thread-pool thread. Hiding the overlay and
        /// navigating both happen back on the UI thread after the await.
        /// </summary>
        private async void LogoutAsync()
        {
            RunOnUIThread(() => LoadingComponent.ToggleLoading(true));

            await Task.Run(() => DroidManager.Instance.UserLogout());

            RunOnUIThread(() =>
            {
                LoadingComponent.ToggleLoading(false);
                // The login screen opens with a fade-in transition and clearStack set, instead of
                // being pushed on top of the settings screens.
                RequestNavigationTo(new AuthenticationLoginPhoneNumberFragment(), transitionAnimation: Activity.TransitionAnimation.FadeIn, clearStack: true);
            });
        }

        private void ProfileButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new PersonalDataProfileFragment());
        private void BillingDataButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new PersonalDataBillingDataFragment());
        private void EmailButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new EmailFragment());
        private void EmailPreferencesButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new EmailPreferencesFragment());
        private void PaymentMethodsButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new PaymentMethodsFragment());
        private void ChangePasswordButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new PersonalDataChangePasswordFragment());
        private void ChangePhoneNumberButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new PersonalDataChangePhoneNumberFragment());
        /// <summary>
        /// Terms and FAQ both open LegalFragment, and the content type chooses which text it shows.
        /// </summary>
        private void TermsButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new LegalFragment(LegalFragment.ContentTypes.TermsAndConditions));
        private void FaqButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new LegalFragment(LegalFragment.ContentTypes.Faq));
        private void RecoverAccountButtonClickEvent(object sender, EventArgs e) => RequestNavigationTo(new RecoverAccountFragment());

        private void LogoutButtonClickEvent(object sender, EventArgs e)
        {
            // The variable is declared first so that the Yes callback can capture it and dismiss
            // the dialog. That callback only runs after Show, when the variable already holds the
            // dialog.
            AlertDialogMessage alertDialog = null;
            alertDialog = new AlertDialogMessage(Activity,
                                                 GetString(Resource.String.settings_logout),
                                                 GetString(Resource.String.settings_logout_dialog_message),
                                                 DroidManager.Configuration.AppConfig.AlertConfig.WarningImageDrawable,
                                                 null,
                                                 GetString(Resource.String.yes),
                                                 (c, args) =>
                                                 {
                                                     alertDialog.Dismiss();
                                                     // The dialog is dismissed before sign-out starts. No
                                                     // callback is passed for the "no" button.
                                                     LogoutAsync();
                                                 },
                                                 GetString(Resource.String.no));
            alertDialog.Show();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.SettingsFragmentLayout, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            HookHeaderComponent(GetString(Resource.String.settings), false, false);

            var subtitle = GetString(Resource.String.settings_subtitle);
            // The subtitle resource may be blank, and in that case no subtitle is set on the
            // header.
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                HeaderComponent.SetSubtitle(subtitle);
            }

            // Shows the footer with the settings item as the current navigation item.
            EnableFooterComponent(FooterComponent.NavigationItems.Settings);

            // Each handler is removed before it is added, so if OnViewCreated runs again for the
            // same button objects a click still fires only once. Removing a handler that is not
            // attached does nothing.
            ProfileButton.Click -= ProfileButtonClickEvent;
            ProfileButton.Click += ProfileButtonClickEvent;
            BillingDataButton.Click -= BillingDataButtonClickEvent;
            BillingDataButton.Click += BillingDataButtonClickEvent;
            EmailButton.Click -= EmailButtonClickEvent;
            EmailButton.Click += EmailButtonClickEvent;
            EmailPreferencesButton.Click -= EmailPreferencesButtonClickEvent;
            EmailPreferencesButton.Click += EmailPreferencesButtonClickEvent;
            PaymentMethodsButton.Click -= PaymentMethodsButtonClickEvent;
            PaymentMethodsButton.Click += PaymentMethodsButtonClickEvent;
            ChangePasswordButton.Click -= ChangePasswordButtonClickEvent;
            ChangePasswordButton.Click += ChangePasswordButtonClickEvent;
            ChangePhoneNumberButton.Click -= ChangePhoneNumberButtonClickEvent;
            ChangePhoneNumberButton.Click += ChangePhoneNumberButtonClickEvent;
            TermsButton.Click -= TermsButtonClickEvent;
            TermsButton.Click += TermsButtonClickEvent;
            FaqButton.Click -= FaqButtonClickEvent;
            FaqButton.Click += FaqButtonClickEvent;
            RecoverAccountButton.Click -= RecoverAccountButtonClickEvent;
            RecoverAccountButton.Click += RecoverAccountButtonClickEvent;
            LogoutButton.Click -= LogoutButtonClickEvent;
            LogoutButton.Click += LogoutButtonClickEvent;
        }
    }
}
