/*
 * Data shapes for a loyalty client: LoyaltyClientInfo holds profile and consent fields under
 * upper-case names, with every consent flag nullable, while LoyaltyClient carries similar data,
 * including a password, with non-nullable consent flags. LoyaltyOffline keeps only the token, card
 * code, name and import time. LoyaltyClient.GetJson is the only behaviour here; it writes a small
 * subset of the profile as a JSON string by string interpolation rather than through a serializer.
 */
using Newtonsoft.Json;
using System;

namespace RestaurantApp
{
    public class LoyaltyClientInfo
    {
        public string COD_CARTAO { get; set; }
        public string EMAIL { get; set; }
        public string NOME { get; set; }
        public DateTime? DATA_NASCIMENTO { get; set; }
        public string NUMCONTR { get; set; }
        public string SEXO { get; set; }
        public string TELEFONE { get; set; }
        public string AccessToken { get; set; }
        public string COD_POSTAL { get; set; }
        public string LOCALIDADE { get; set; }
        public string RUA { get; set; }
        /// <summary>
        /// These flags are bool?, so a flag left out of the input stays null and can be told apart
        /// from an explicit false.
        /// </summary>
        public bool? ACEITA_EMAIL_PRIVACIDADE { get; set; }
        public bool? ACEITA_POLITICA_PRIVACIDADE { get; set; }
        public bool? ACEITA_POSTAL_PRIVACIDADE { get; set; }
        public bool? ACEITA_SMS_PRIVACIDADE { get; set; }
        public bool? ACEITA_TELEFONE_PRIVACIDADE { get; set; }
        public bool? ACEITA_EMAIL_MARKETING { get; set; }
        public bool? ACEITA_POLITICA_MARKETING { get; set; }
        public bool? ACEITA_POSTAL_MARKETING { get; set; }
        public bool? ACEITA_SMS_MARKETING { get; set; }
        public bool? ACEITA_TELEFONE_MARKETING { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public DateTime? RECUPERADO_DATA { get; set; }
    }

    public class LoyaltyClient
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string Nome { get; set; }
        public DateTime? Dn { get; set; }
        public string Contribuinte { get; set; }
        public string Sexo { get; set; }
        public string Telemovel { get; set; }
        public string AccessToken { get; set; }
        public string CodCartao { get; set; }
        public string CP { get; set; }
        public string Localidade { get; set; }
        public string Rua { get; set; }
        /// <summary>
        /// Unlike in LoyaltyClientInfo, these flags are plain bool, so any flag not set reads as
        /// false.
        /// </summary>
        public bool ACEITA_POLITICA_PRIVACIDADE { get; set; }
        public bool ACEITA_TELEFONE_PRIVACIDADE { get; set; }
        public bool ACEITA_SMS_PRIVACIDADE { get; set; }
        public bool ACEITA_EMAIL_PRIVACIDADE { get; set; }
        public bool ACEITA_POSTAL_PRIVACIDADE { get; set; }
        public bool ACEITA_POLITICA_MARKETING { get; set; }
        public bool ACEITA_TELEFONE_MARKETING { get; set; }
        public bool ACEITA_SMS_MARKETING { get; set; }
        public bool ACEITA_POSTAL_MARKETING { get; set; }
        public bool ACEITA_EMAIL_MARKETING { get; set; }
        public bool? APLICAR_RGPD { get; set; }
        public string INDICATIVO_PAIS { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public DateTime? DateImported { get; set; }
        public bool? LinkEmailAccount { get; set; }

        /// <summary>
        /// Writes only Email, Nome, Dn, Contribuinte, Sexo, Telemovel, CP and Localidade; the
        /// password, token, address street, consent flags and social fields are left out.
        /// </summary>
        public string GetJson()
        {
            // The Dn fragment carries its own trailing comma, so when Dn is null the whole pair
            // disappears and Contribuinte follows the Email and Nome pairs directly; when set, the
            // date is written as yyyy-MM-dd with no time part. Values are inserted as they stand,
            // and a null string yields an empty value between the quotes.
            return
                $@"{{""Email"":""{Email}"",""Nome"":""{Nome}"",{(this.Dn.HasValue ? $@"""Dn"":""{this.Dn.Value.ToString("yyyy-MM-dd")}"",": "")}""Contribuinte"":""{Contribuinte}"",""Sexo"":""{Sexo}"",""Telemovel"":""{Telemovel}"",""CP"":""{CP}"",""Localidade"":""{Localidade}""}}";
        }
    }

    public class LoyaltyOffline
    {
        public string AccessToken { get; set; }
        public string CodCartao { get; set; }
        public string Nome { get; set; }
        public DateTime? DateImported { get; set; }
    }
}
