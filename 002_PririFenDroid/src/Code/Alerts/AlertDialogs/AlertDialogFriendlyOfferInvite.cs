/*
 * Builds a modal invite dialog with a name field and a phone field, where the phone field's button
 * lets the user fill both fields from a device contact. The constructor inflates the layout and
 * wires the buttons on the UI thread. The show and dismiss hooks attach the contact handlers to
 * the host activity only while the dialog is visible. Tapping the phone field's button either asks
 * for the read-contacts permission or launches the contact picker, and the picked contact comes
 * back through the activity's ContactPicked event, which fills both fields.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Widget;
using PririFen.Droid.Code.Components;
using System;

namespace PririFen.Droid.Code
{
    public class AlertDialogFriendlyOfferInvite : H3AlertDialog
    {
        /// <summary>
        /// This and PhoneInputText read the current field text, so they work only after the
        /// constructor's UI-thread block has created the fields; before that the fields are null.
        /// </summary>
        public string NameInputText
        {
            get
            {
                return NameInputTextField.Text;
            }
        }
        public string PhoneInputText
        {
            get
            {
                return PhoneInputTextField.Text;
            }
        }


        private TextFieldComponent NameInputTextField { get; set; }
        private TextFieldComponent PhoneInputTextField { get; set; }


        public AlertDialogFriendlyOfferInvite(Activity activity, EventHandler inviteButtonEvent = null)
        {

            Activity = activity;

            // Everything below goes through RunOnUiThread, so when the constructor is called off
            // the UI thread, the fields and Dialog stay null until the posted block has run.
            Activity.RunOnUiThread(() =>
            {

                View view = Activity.LayoutInflater.Inflate(Resource.Layout.AlertDialogFriendlyOfferInviteLayout, null);

                View nameInputView = view.FindViewById<View>(Resource.Id.alert_friendly_offer_invite_name_input);
                View phoneInputView = view.FindViewById<View>(Resource.Id.alert_friendly_offer_invite_phone_input);

                Button closeButton = view.FindViewById<Button>(Resource.Id.alert_friendly_offer_invite_close_button);
                Button inviteButton = view.FindViewById<Button>(Resource.Id.alert_friendly_offer_invite_invite_button);

                NameInputTextField = new TextFieldComponent(nameInputView, false, false)
                {
                    TextLabel = Activity.GetString(Resource.String.name)
                };

                PhoneInputTextField = new TextFieldComponent(phoneInputView, false, true)
                {
                    TextLabel = Activity.GetString(Resource.String.alert_friendly_offer_invite_phone_label),
                    TextPrefix = "+351",
                    InputType = InputTypes.ClassPhone
                };
                PhoneInputTextField.FieldButtonClicked += ContactsButtonClickEvent;

                closeButton.Click += (object sender, EventArgs e) =>
                {
                    Dismiss();
                };

                // A caller-supplied handler replaces the default dismiss, so with one given the
                // dialog stays open until the caller dismisses it.
                if (inviteButtonEvent != null)
                {
                    inviteButton.Click += inviteButtonEvent;
                }
                else
                {
                    inviteButton.Click += (object sender, EventArgs e) =>
                    {
                        Dismiss();
                    };
                }


                // Removing before adding keeps exactly one subscription of each handler, even if
                // this block runs again.
                OnShow -= OnShowEvent;
                OnShow += OnShowEvent;
                OnDismiss -= OnDismissEvent;
                OnDismiss += OnDismissEvent;


                // Create and setup the dialog
                Dialog = new Dialog(Activity, Resource.Style.AlertDialogStyle);
                Dialog.SetContentView(view);
                // Not cancelable: back presses and outside taps leave it open, so it closes only
                // through Dismiss.
                Dialog.SetCancelable(false);

            });
        }


        private void PickContact()
        {

            // Picks from phone-number entries with request code 3; the dialog learns the outcome
            // through the activity's ContactPicked event.
            var intent = new Intent(Intent.ActionPick, ContactsContract.Contacts.ContentUri).SetType("vnd.android.cursor.dir/phone_v2");
            Activity.StartActivityForResult(intent, 3);
        }

        private void ContactsButtonClickEvent(object sender, EventArgs e)
        {

            // Without the permission, this only makes the request; the picker opens later from
            // ReadContactsPermissionRequestedEvent once the permission is granted.
            if (!Activity.HasReadContactsPermission())
            {
                Activity.RequestReadContactsPermission();
                return;
            }

            PickContact();
        }

        private void ReadContactsPermissionRequestedEvent(object sender, bool permissionGranted)
        {

            if (!permissionGranted)
            {
                return;
            }

            PickContact();
        }

        private void OnShowEvent(object sender, EventArgs e)
        {

            // Subscribed on show and removed on dismiss, so only a visible dialog reacts to
            // contact picks and permission results.
            Activity.ContactPicked -= ContactPickedEvent;
            Activity.ContactPicked += ContactPickedEvent;

            Activity.ReadContactsPermissionRequested -= ReadContactsPermissionRequestedEvent;
            Activity.ReadContactsPermissionRequested += ReadContactsPermissionRequestedEvent;

        }

        private void OnDismissEvent(object sender, EventArgs e)
        {

            Activity.ContactPicked -= ContactPickedEvent;

            Activity.ReadContactsPermissionRequested -= ReadContactsPermissionRequestedEvent;

        }

        private void ContactPickedEvent(object sender, Activity.ContactData data)
        {

            if (data == null)
            {
                return;
            }

            NameInputTextField.Text = data.Name;

            // Strips plus signs, dashes, parentheses and spaces, then keeps the last nine
            // characters: "+351 912-345-678" becomes "351912345678" and then "912345678". A null
            // number sets the phone field to null, while the name is still filled.
            string phone = data.PhoneNumber?.Replace("+", "").Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
            if (phone?.Length > 9)
            {
                phone = phone.Substring(phone.Length - 9);
            }
            PhoneInputTextField.Text = phone;
        }

    }
}
