// Stand-in for Mono.Android's Android.Provider.ContactsContract: the names the contact picker uses (the contacts
// address, the display name and phone number columns).
namespace Android.Provider
{
    public sealed partial class ContactsContract : Java.Lang.Object
    {
        public partial class Contacts : Java.Lang.Object
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");

            public static partial class InterfaceConsts
            {
                public const string DisplayNamePrimary = "display_name";
            }
        }

        public sealed partial class CommonDataKinds : Java.Lang.Object
        {
            public sealed partial class Phone : Java.Lang.Object
            {
                public const string Number = "data1";
            }
        }
    }
}
