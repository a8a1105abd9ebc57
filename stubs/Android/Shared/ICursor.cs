// Stand-in for Mono.Android (Android.Database.ICursor): declared here only so ContentResolver/ContentProvider compile;
// the extras half (android-extras) gives its members.
namespace Android.Database
{
    public partial interface ICursor { }
}
