/*
 * Drives the app's login and registration through the device driver and the backend state from the
 * JobTest base, asserting on the text dumps that each driver call returns. The registration tests
 * share OpenRegistration, which reaches the SMS code screen. They then either read the code the
 * backend recorded or pick one that differs from it, before setting a password.
 */
using Xunit;

namespace PririFen.Tests
{
    public class AuthenticationTests : JobTest
    {
        /// <summary>
        /// The login screen answers this number with "Número não registado", so it drives the
        /// registration path rather than a login.
        /// </summary>
        private const string NewPhone = "919999999";

        /// <summary>Login screen → unknown phone → "Registar" → the form filled, terms read, "Aceito"; returns the code screen.</summary>
        private string OpenRegistration()
        {
            Device.Launch();
            Device.Type("login_phone_number_input", NewPhone);
            Assert.Contains("Número não registado", Device.Tap("login_phone_number_forward"));
            // The unknown-number dialog's negative button is the way into the registration form.
            Device.Tap("alert_dialog_message_negative_button");
            Device.Type("registration_phone_number_name", "Carla Sousa");
            Device.Type("registration_phone_number_email", "carla@example.pt");
            Device.Type("registration_phone_number_input", NewPhone);
            Device.Check("registration_phone_number_email_yes");
            Device.Check("registration_phone_number_sms_no");
            // Reading the terms opens a separate screen, so Back is needed to return to the form
            // before agreeing.
            Assert.Contains("Termos e Condições do Cartão PririFen", Device.Tap("registration_phone_number_terms"));
            Device.Back();
            return Device.Tap("registration_phone_number_agree");
        }

        [Fact]
        public void LogInWithPhoneAndPasswordOpensTheClientsCard()
        {
            Device.Launch();
            Device.Type("login_phone_number_input", Phone);
            Assert.Contains("login_password_input", Device.Tap("login_phone_number_forward"));
            Device.Type("login_password_input", Password);

            var home = Device.Tap("login_password_forward");
            Assert.Contains("footer_root", home);
            // The card shows the seeded client's 649 points, which proves the login reached that
            // client's own card.
            Assert.Contains("tuga_points TextView \"649\"", home);
        }

        [Fact]
        public void WrongPasswordShowsTheErrorAndStaysOnThePasswordScreen()
        {
            // LogIn from the base class runs the same phone-then-password path, here with a wrong
            // password.
            var screen = LogIn(password: "Pririfen2023");

            Assert.Contains("Password errada", screen);
            Assert.Contains("login_password_input", screen);
            Assert.DoesNotContain("footer_root", screen);
        }

        [Fact]
        public void RegisterWithTheSmsCodeAndAPasswordThenAnInvoiceOpensTheNewCard()
        {
            // The code screen shows the nine-digit number grouped in threes, 919999999 as "919 999
            // 999".
            Assert.Contains("919 999 999", OpenRegistration());
            // The code is taken from what the backend recorded when it sent the SMS, so the test
            // never depends on a fixed value.
            Device.Type("reset_password_code", Backend.State.LastSmsCode);
            Device.Type("reset_password_first", "carla2024");
            // Both fields match "carla2024" yet the button stays disabled, while "Carla2024"
            // passes below; the capital letter is the only difference.
            Assert.Contains("reset_password_save Button \"Criar conta\" (disabled)", Device.Type("reset_password_second", "carla2024"));
            Device.Type("reset_password_first", "Carla2024");
            Device.Type("reset_password_second", "Carla2024");

            // After the account is created, the email screen comes up prefilled with the address
            // typed in the registration form.
            Assert.Contains("text_field_input EditText \"carla@example.pt\"", Device.Tap("reset_password_save"));
            Device.Type("Instagram_input", "carla.sousa");
            Assert.Contains("invoice_ignore", Device.Tap("email_save"));
            Device.Type("invoice_input", "FS PF001/2024-0815");

            var home = Device.Tap("invoice_save");
            Assert.Contains("footer_root", home);
            // The first invoice gives the new card 143 points.
            Assert.Contains("tuga_points TextView \"143\"", home);
        }

        [Fact]
        public void WrongSmsCodeIsRefused()
        {
            OpenRegistration();
            // Either branch gives a code that is sure to differ from the one the backend sent.
            Device.Type("reset_password_code", Backend.State.LastSmsCode == "00000" ? "11111" : "00000");
            Device.Type("reset_password_first", "Carla2024");
            Device.Type("reset_password_second", "Carla2024");

            var screen = Device.Tap("reset_password_save");
            Assert.Contains("Código inválido", screen);
            // On refusal the save button is disabled again and the email screen is never reached.
            Assert.Contains("reset_password_save Button \"Criar conta\" (disabled)", screen);
            Assert.DoesNotContain("email_save", screen);
        }
    }
}
