/*
 * Walks one logged-in session through the challenges tab, a challenge's detail, the wall of fame
 * and the friendly-offer invite, with each step relying on the screen the previous one left. Each
 * contact pick is answered with Device.Contact after the app opens its picker. The backend's reply
 * decides whether an invite is refused, for a friend already registered, or recorded.
 */
using Xunit;

namespace PririFen.Tests
{
    public class ChallengesTests : JobTest
    {
        [Fact]
        public void ChallengesListDetailWallOfFameAndInviteAFriend()
        {
            LogIn();
            var list = Device.Tap("footer_nav_challenges_button");
            Assert.Contains("challenge_item_name TextView \"Oferta amiga\"", list);
            Assert.Contains("challenge_item_progress_text TextView \"Nível 2\"", list);
            Assert.Contains("challenge_item_progress_value TextView \"99/500\"", list);

            // the profile challenge: its targets, and the link of its description opens the profile
            var profileChallenge = Device.Tap("challenge_item_button", 5);
            Assert.Contains("CheckBox \"Data de nascimento\" [x]", profileChallenge);
            Assert.Contains("\"Preencha os seus dados no seu perfil e ganhe 50 pontos.\"", profileChallenge);
            Assert.Contains("profile_save", Device.Tap("challenge_description"));
            Device.Back();
            // The two Backs leave the profile and then the challenge detail, returning to the list
            // that holds the wall-of-fame toggle.
            Device.Back();

            // the wall of fame: a trophy won, shared as a picture
            Device.Check("challenges_header_wall_of_fame_button");
            Assert.Contains("wall_of_fame_description TextView \"Concluiu os primeiros passos.\"", Device.Tap("wall_of_fame_item_left"));
            // Sharing shows up as the dump of an intent carrying an image stream.
            Assert.Contains("typ=image/* (has extras) } stream=", Device.Tap("wall_of_fame_share"));

            // the friendly offer of the home banner: a friend picked from the contacts is invited
            Device.Tap("wall_of_fame_return");
            Device.Tap("footer_nav_resiste_button");
            Device.Tap("tuga_resiste_highlight_button");
            // a friend who already has an account is refused
            Device.Tap("friendly_offer_main_invite");
            Device.Tap("text_field_button");
            Device.Contact("Bruno Costa", "913 456 789");
            Assert.Contains("alert_dialog_error_title TextView \"Amigo já registado\"", Device.Tap("alert_friendly_offer_invite_invite_button"));
            Device.Tap("alert_dialog_error_close_button");
            Device.Tap("friendly_offer_main_invite");
            // The picker opens as an ACTION_PICK intent; Device.Contact on the next line answers
            // it.
            Assert.Contains("act=android.intent.action.PICK", Device.Tap("text_field_button"));
            var invite = Device.Contact("Diana Sousa", "+351 961 234 567");
            Assert.Contains("text_field_input EditText \"Diana Sousa\"", invite);
            // The picked "+351 961 234 567" lands in the field as "961234567", without the country
            // prefix or spaces.
            Assert.Contains("text_field_input EditText \"961234567\"", invite);
            Assert.Contains("alert_dialog_message_title TextView \"Convite registado\"", Device.Tap("alert_friendly_offer_invite_invite_button"));
            var invited = Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("friendly_offer_target_name TextView \"Diana Sousa\"", invited);
            // The invited friend's phone is shown grouped in threes again.
            Assert.Contains("friendly_offer_target_phone TextView \"961 234 567\"", invited);
            Assert.Contains("\"Convites que ainda pode fazer: 1.\"", invited);
            // The invitation message is built with the friend's name.
            Assert.Contains("text=\"Olá Diana Sousa! Convidei-te", invited);
        }
    }
}
