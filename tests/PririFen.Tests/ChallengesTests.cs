using System.Linq;
using RestaurantApp;
using RestaurantApp.Model;
using Xunit;

namespace PririFen.Tests
{
    public class ChallengesTests : JobTest
    {
        private const string AppToken = "PRIRIFEN-LOYALTY-APP";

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
            Device.Back();

            // the wall of fame: a trophy won, shared as a picture
            Device.Check("challenges_header_wall_of_fame_button");
            Assert.Contains("wall_of_fame_description TextView \"Concluiu os primeiros passos.\"", Device.Tap("wall_of_fame_item_left"));
            Assert.Contains("typ=image/* (has extras) } stream=", Device.Tap("wall_of_fame_share"));

            // the friendly offer of the home banner: a friend picked from the contacts is invited
            Device.Tap("wall_of_fame_return");
            Device.Tap("footer_nav_resiste_button");
            Device.Tap("tuga_resiste_highlight_button");
            Device.Tap("friendly_offer_main_invite");
            Assert.Contains("act=android.intent.action.PICK", Device.Tap("text_field_button"));
            var invite = Device.Contact("Diana Sousa", "+351 961 234 567");
            Assert.Contains("text_field_input EditText \"Diana Sousa\"", invite);
            Assert.Contains("text_field_input EditText \"961234567\"", invite);
            Assert.Contains("alert_dialog_message_title TextView \"Convite registado\"", Device.Tap("alert_friendly_offer_invite_invite_button"));
            var invited = Device.Tap("alert_dialog_message_positive_button");
            Assert.Contains("friendly_offer_target_name TextView \"Diana Sousa\"", invited);
            Assert.Contains("friendly_offer_target_phone TextView \"961 234 567\"", invited);
            Assert.Contains("\"Convites que ainda pode fazer: 1.\"", invited);
            Assert.Contains("text=\"Olá Diana Sousa! Convidei-te", invited);
        }

        // the library's loyalty client of a seeded client, logged in with phone and password
        private static Loyalty LoggedIn(string phone, string password)
        {
            Loyalty.url = "http://127.0.0.1:5080/loyalty/";
            var manager = new Manager("PRIRIFEN-ANDROID", "pririfen-secret-2024", "http://127.0.0.1:5080/", 1, 1, AppToken);
            Assert.True(manager.LoyaltyManager.LoginWithPhone(phone, password));
            return manager.LoyaltyManager;
        }

        private static LoyaltyChallenge InviteChallenge(Loyalty client)
            => client.GetClientInviteChallenges().Single(c => c.ChallengeType == (int)LoyaltyChallenge.ChallengeTypes.FidelityFriendsCount);

        private static int Invite(Loyalty client, string name, string phone)
            => client.RegisterChallengeInvite(new ChallengesInviteRequest { ChallengeCode = InviteChallenge(client).Id, Invite_Name = name, MobilePhone = phone });

        [Fact]
        public void InviteIsRefusedWhenThePhoneIsTakenOrNoInviteIsLeftOrTheClientIsNotAllowedYet()
        {
            var ana = LoggedIn(Phone, Password);
            Assert.Equal(101, Invite(ana, "Bruno", "913456789"));
            Assert.Equal(102, Invite(ana, "Carla", "934567890"));
            Assert.Equal(0, Invite(ana, "Diana", "961234567"));
            Assert.Equal(0, Invite(ana, "Eva", "962345678"));
            Assert.NotEqual(0, Invite(ana, "Filipa", "963456789"));
            Assert.Equal(new[] { "934567890", "961234567", "962345678" }, InviteChallenge(ana).ChallengesTargetsCompleted.Select(t => t.Description));

            var bruno = LoggedIn("913456789", "Frango2023");
            Assert.False(InviteChallenge(bruno).invite_allowed);
            Assert.NotEqual(0, Invite(bruno, "Filipa", "963456789"));
        }

        [Fact]
        public void InviteChallengeIsCompletedByTheInvitedFriendsFirstPurchase()
        {
            var ana = LoggedIn(Phone, Password);
            Assert.Equal(0, Invite(ana, "Diana", "961234567"));

            // the friend registers with the number she was invited on, then registers a purchase
            var friend = new Loyalty(1, AppToken, 1, null);
            Assert.False(friend.UsersExist("961234567", out _));
            Assert.True(friend.RegisterUser(new UserLoginRegister { Name = "Diana Sousa", Email = "diana.sousa@example.pt", PhoneNumber = "961234567", Password = "Diana2024", AcceptPrivacyPolicy = true }, out _));
            var points = ana.Getpoints();
            Assert.False(InviteChallenge(ana).IsCompleted);

            Assert.True(friend.RegisterTransactionQRCode("FS PF001/2024-0815"));
            var challenge = InviteChallenge(ana);
            Assert.True(challenge.IsCompleted);
            Assert.Single(challenge.ChallengesTrophies);
            Assert.Equal(points + challenge.PrizePoints, ana.Getpoints());
        }
    }
}
