/*
 * Runs the account jobs from the settings tab, plus the push and SMS paths. One long job does
 * these steps in order: edits the profile, billing data, contact identifiers, preferences and
 * payment methods; asks for a recovery e-mail; changes the password, then the phone number; logs
 * out and back in with the new number and password. Two short jobs show that a wrong current
 * password and a taken phone number are refused, with the server left unchanged. The last job
 * checks push registration, SMS autofill of the code, and push messages both while the app runs
 * and after a restart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PririFen.Tests
{
    public class SettingsPushTests : JobTest
    {
        private const string NewPhone = "916000111";

        /// <summary>Logs in and opens the footer's Settings tab.</summary>
        private string OpenSettings()
        {
            LogIn();
            return Device.Tap("footer_nav_settings_button");
        }

        /// <summary>
        /// Builds a push payload for the given client id. The challenge id, when given, goes under
        /// its own key so the notification leads to that challenge. The driver returns the screen
        /// after delivery.
        /// </summary>
        private string Push(string clientId, string challengeId = null)
        {
            var message = new Dictionary<string, string> { ["title"] = "Desafio concluído", ["body"] = "Ganhou 50 pontos", ["clientId"] = clientId };
            if (challengeId != null)
            {
                message["DESAFIO"] = challengeId;
            }
            return Device.Push(message);
        }

        [Fact]
        public void SettingsEditTheProfileAndBillingDataChangePasswordAndPhoneThenLogOut()
        {
            Assert.Contains("settings_logout", OpenSettings());
            Device.Tap("settings_profile");
            Device.Type("profile_name", "Ana Sofia Martins");
            // The second text field is the birth date. Tapping it opens a date dialog that already
            // holds the saved date, which is replaced and confirmed with the dialog's first
            // button.
            Assert.Contains("android:edit EditText \"14/05/1990\"", Device.Tap("text_field_input", 2));
            Device.Type("android:edit", "03/02/1991");
            Device.Tap("android:button1");
            Device.Tap("spinner_input");
            Device.Tap("android:text1", 4);
            Device.Type("profile_postal_code", "12345");
            // A five-digit postal code is refused. Seven digits are accepted and shown in 4-3
            // form, so "1000100" becomes "1000-100".
            Assert.Contains("Introduza um código postal válido", Device.Tap("profile_save"));
            Device.Tap("alert_dialog_error_close_button");
            Assert.Contains("EditText \"1000-100\"", Device.Type("profile_postal_code", "1000100"));
            Assert.Contains("Perfil guardado", Device.Tap("profile_save"));
            Device.Tap("alert_dialog_message_positive_button");
            var ana = Backend.State.Clients.First(c => c.Id == 1);
            // The tuple compares four profile fields at once. The fourth spinner item is stored as
            // "U".
            Assert.Equal(("Ana Sofia Martins", (System.DateTime?)new System.DateTime(1991, 2, 3), "U", "1000-100"), (ana.Name, ana.BirthDate, ana.Sex, ana.PostalCode));

            Device.Tap("settings_billing_data");
            Device.Type("billing_data_tax_number", "123456788");
            // The first tax number is refused and the second accepted. The refusal comes in a
            // message dialog, closed with its positive button.
            Assert.Contains("NIF inválido", Device.Tap("billing_data_save"));
            Device.Tap("alert_dialog_message_positive_button");
            Device.Type("billing_data_tax_number", "501964843");
            Assert.Contains("Dados de faturação guardados", Device.Tap("billing_data_save"));
            Device.Tap("alert_dialog_message_positive_button");

            Device.Tap("settings_email");
            // an identifier can be cleared: the save button stands on every field
            Assert.DoesNotContain("email_save Button \"Guardar\" (disabled)", Device.Type("Facebook_input", ""));
            Device.Type("Instagram_input", "ana.sofia");
            Assert.Contains("E-mail guardado", Device.Tap("email_save"));
            Device.Tap("alert_dialog_message_positive_button");
            Device.Tap("settings_email_preferences");
            Device.Check("sms_no_sms");
            Assert.Contains("Preferências guardadas", Device.Tap("email_preferences_save"));
            Device.Tap("alert_dialog_message_positive_button");
            Device.Tap("settings_payment_methods");
            Device.Check("payments_use_mbway");
            Assert.Contains("Métodos de pagamento guardados", Device.Tap("payments_save"));
            Device.Tap("alert_dialog_message_positive_button");
            // These fields belong to the client object fetched earlier, so they show what the
            // server stored after each save.
            Assert.Equal(("501964843", "ana.sofia", false, (bool?)false), (ana.TaxNumber, ana.Instagram, ana.Consents["ACEITA_SMS_MARKETING"], ana.MBWay));

            Assert.Contains("Termos e Condições do Cartão PririFen", Device.Tap("settings_terms"));
            Device.Back();
            Device.Tap("settings_recover_account");
            Device.Type("recover_account_email", "ana.antiga@example.pt");
            Assert.Contains("E-mail enviado", Device.Tap("recover_account_submit"));
            // The recovery request makes the backend record an e-mail that holds a recovery link.
            Assert.Contains("/recover?code=", Backend.State.LastEmail);
            Device.Tap("alert_dialog_message_positive_button");

            Device.Tap("settings_change_password");
            Device.Type("change_password_current", Password);
            Device.Tap("change_password_forward");
            Device.Type("change_password_new_first", "novapass1");
            // Matching entries in lowercase only keep the change button disabled. The same
            // password with a capital letter enables it.
            Assert.Contains("change_password_new_change Button \"Alterar password\" (disabled)", Device.Type("change_password_new_second", "novapass1"));
            Device.Type("change_password_new_first", "Novapass1");
            Device.Type("change_password_new_second", "Novapass1");
            Assert.Contains("Password alterada", Device.Tap("change_password_new_change"));
            Device.Tap("alert_dialog_message_positive_button");
            Device.Back();

            Device.Tap("settings_change_phone_number");
            Device.Type("change_phone_number_new", NewPhone);
            Assert.Contains("916 000 111", Device.Tap("change_phone_number_forward"));
            // After 45 seconds, "Reenviar SMS" ends its line, meaning the button no longer carries
            // the disabled suffix. The appended newline lets the pattern match even when that line
            // is the last on the screen.
            Assert.Contains("Reenviar SMS\"\n", Device.Wait(System.TimeSpan.FromSeconds(45)) + "\n");
            Device.Tap("change_phone_number_authentication_resend");
            // The code read after the resend is the one in force. Its five digits go one per
            // field.
            var code = Backend.State.LastSmsCode;
            for (int i = 0; i < 5; i++)
            {
                Device.Type("change_phone_number_authentication_field" + (i + 1), code.Substring(i, 1));
            }
            Assert.Contains("Número alterado", Device.Tap("change_phone_number_authentication_validate"));
            Assert.Contains("settings_logout", Device.Tap("alert_dialog_message_positive_button"));

            Assert.Contains("Terminar sessão", Device.Tap("settings_logout"));
            Assert.Contains("login_phone_number_forward", Device.Tap("alert_dialog_message_positive_button"));
            // A new driver launched on the same data folder also opens on login, so the logout
            // cleared the saved session.
            Assert.Contains("login_phone_number_forward", new PririFen.Device.DeviceDriver(DataFolder).Launch());
            Device.Type("login_phone_number_input", NewPhone);
            Device.Tap("login_phone_number_forward");
            Device.Type("login_password_input", "Novapass1");
            // The new number and password log in to the same 649-point balance.
            Assert.Contains("tuga_points TextView \"649\"", Device.Tap("login_password_forward"));
        }

        [Fact]
        public void WrongOldPasswordIsRefused()
        {
            OpenSettings();
            Device.Tap("settings_change_password");
            Device.Type("change_password_current", "Pririfen2023");

            var screen = Device.Tap("change_password_forward");
            Assert.Contains("A password atual não está correta.", screen);
            Assert.DoesNotContain("change_password_new_first", screen);
            // The server still holds the original password.
            Assert.Equal(Password, Backend.State.Clients.First(c => c.Phone == Phone).Password);
        }

        [Fact]
        public void TakenPhoneNumberIsRefusedWithoutAnSms()
        {
            OpenSettings();
            Device.Tap("settings_change_phone_number");
            Device.Type("change_phone_number_new", "913456789");

            var screen = Device.Tap("change_phone_number_forward");
            Assert.Contains("Este número de telemóvel já está associado a outra conta.", screen);
            Assert.DoesNotContain("change_phone_number_authentication_field1", screen);
            // The backend recorded no SMS at all.
            Assert.Null(Backend.State.LastSms);
        }

        [Fact]
        public void PushRegistersTheDeviceAnSmsFillsTheCodeAndAMessageOpensItsChallenge()
        {
            Device.Launch();
            // Launching writes the push token into the device's data folder. The backend first
            // stores that token with no client, then links it to client 1 after login.
            var token = File.ReadAllText(Path.Combine(DataFolder, "firebase-token"));
            Assert.Contains(Backend.State.Devices, d => d.Token == token && d.ClientId == null);
            Device.Type("login_phone_number_input", Phone);
            Device.Tap("login_phone_number_forward");
            Device.Type("login_password_input", Password);
            Device.Tap("login_password_forward");
            Assert.Contains(Backend.State.Devices, d => d.Token == token && d.ClientId == 1);

            Device.Tap("footer_nav_settings_button");
            Device.Tap("settings_change_phone_number");
            Device.Type("change_phone_number_new", NewPhone);
            Device.Tap("change_phone_number_forward");
            // Delivering the last SMS fills the five code fields and validates on its own, with no
            // tap. The fifth field holds the code's fifth digit.
            var filled = Device.Sms(Backend.State.LastSms);
            Assert.Contains("Número alterado", filled);
            Assert.Contains("change_phone_number_authentication_field5 EditText \"" + Backend.State.LastSmsCode[4] + "\"", filled);
            Assert.Equal(NewPhone, Backend.State.Clients.First(c => c.Id == 1).Phone);
            Device.Tap("alert_dialog_message_positive_button");

            // A message for the logged-in client that carries a challenge id shows a dialog and is
            // listed as the first message.
            var screen = Push("1", "109");
            Assert.Contains("alert_dialog_message_title TextView \"Desafio concluído\"", screen);
            Assert.Contains("1. Desafio concluído | Ganhou 50 pontos", screen);
            Device.Tap("alert_dialog_message_positive_button");
            // a message for another client is not shown
            screen = Push("2");
            Assert.DoesNotContain("[dialog]", screen);
            Assert.DoesNotContain("2. Desafio concluído", screen);
            // The first notification still opens its challenge.
            Assert.Contains("wall_of_fame_title TextView \"Nível PririFen\"", Device.Notification(1));

            // the app closed (the phone restarted): the system shows the notification, whose tap opens the challenge
            var restarted = new PririFen.Device.DeviceDriver(DataFolder);
            // The restarted driver is never launched, so the push reaches a closed app and the
            // system shows it. Tapping that notification starts the app on the challenge.
            Assert.Contains("[home screen: the app is closed]", restarted.Push(new Dictionary<string, string> { ["title"] = "Desafio concluído", ["body"] = "Ganhou 50 pontos", ["clientId"] = "1", ["DESAFIO"] = "109" }));
            Assert.Contains("wall_of_fame_title TextView \"Nível PririFen\"", restarted.Notification(1));
        }
    }
}
