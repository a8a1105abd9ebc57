/*
 * Wraps a remote loyalty REST service for the app. It covers account registration and login, card
 * lookup, profile and consent updates, password and validation-code flows, stores, brands, CMS
 * content, points, transactions, vouchers, challenges, prizes and payment settings. Every request
 * goes through one shared HTTPUtils instance. Its headers carry the store id and app token set at
 * construction, plus an AccessToken header written by login, registration, GetCardInfo,
 * SetPassword and the Client getter, so each later call runs under the last token written. The
 * current card (token, card code, name) is kept in the key chain under "loyaltyCard", and Logout
 * wipes it with the per-user caches. Most methods catch exceptions and return null, false, an
 * empty list or an error value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestaurantApp.Model;
namespace RestaurantApp
{
    /// <summary>
    /// Each instance holds per-session caches (stores, brands, CMS, card statistics, vouchers,
    /// client name) that live until Logout or a new instance; Logout does not clear the stores or
    /// brands caches, so those survive a change of user.
    /// </summary>
    public class Loyalty
    {
        /// <summary>
        /// CreateForExternalVoucher casts the integer ErrorCode from a failed response straight to
        /// this enum, so the implicit values matter: Ok 0, InvalidVoucherNumber 1,
        /// PromotionCodeAllreadyUsed 2, VoucherLimitExceded 3, Error 4. Reordering or inserting
        /// members changes which result a given code maps to.
        /// </summary>
        public enum ActiveVoucherResult
        {
            Ok,
            InvalidVoucherNumber,
            PromotionCodeAllreadyUsed,
            VoucherLimitExceded,
            Error,
            /// <summary>
            /// Alias with the same value 0 as Ok, so comparing against either name gives the same
            /// answer.
            /// </summary>
            voucherAdicionadoxSucesso = Ok
        }
        /// <summary>
        /// Values are Ok 0, WrongOld 1 and Error 2; the other names are aliases of these. Both
        /// ChangePassword overloads only ever return Ok or Error, so callers never see WrongOld
        /// from this class.
        /// </summary>
        public enum ChangePasswordResult
        {
            Ok,
            WrongOld,
            Error,
            Success = Ok,
            Failed = Error,
            GeneralError = Error
        }
        /// <summary>
        /// Values are explicit and start at 1, so default(challengeTypeEnum), which is 0, names no
        /// member.
        /// </summary>
        public enum challengeTypeEnum
        {
            INSTALACAO_APP = 1,
            PONTOS = 2,
            COMPRA = 3,
            DESAFIOS = 4,
            CAMPOS = 5,
            AVALIACOES = 6,
            TOP = 7,
            CONVITE = 8,
            RANK = 9
        }
        /// <summary>
        /// Carries a response as an array of key/value pairs with untyped values, leaving callers
        /// to cast each value.
        /// </summary>
        public class RegisterUserResponse
        {
            public KeyValuePair<string, object>[] Values { get; set; }
        }

        /// <summary>
        /// Static and read only when the constructor builds the HTTP client, so assigning a new
        /// value affects only Loyalty instances created afterwards.
        /// </summary>
        public static string url = @"https://api-loyalty.example/";
        private readonly string TokenApp;
        /// <summary>
        /// Sent as the StoreExternalId header on every request made through this instance.
        /// </summary>
        private readonly int StoreExternalId;
        /// <summary>
        /// Used only as the codEmpresa filter when GetStores fetches the store list.
        /// </summary>
        private readonly int CodEmpresa;
        /// <summary>
        /// Cache filled by the first successful GetStores call and returned unchanged afterwards.
        /// </summary>
        private List<StoreL> stores;
        private List<BrandL> Brands;
        /// <summary>
        /// Single client for all calls; headers added to it persist, so a token set by one method
        /// is sent by every later request.
        /// </summary>
        private HTTPUtils http { get; set; }
        /// <summary>
        /// Used for the user profile, the current language locale, local stores, local user
        /// login/registration and the prizes chosen for redemption.
        /// </summary>
        private Manager Manager { get; set; }
        /// <summary>
        /// CMS cache; only a non-empty list counts as cached, and Logout clears it in place.
        /// </summary>
        private List<Cms> AllCMS { get; set; }
        /// <summary>
        /// Nome do cliente cacheado
        /// </summary>
        private string ClientName { get; set; }
        /// <summary>
        /// Backing field for the current card; null when nothing is stored or after Logout.
        /// </summary>
        private LoyaltyOffline _Client { get; set; }
        /// <summary>
        /// Reading this property reloads the card from the key chain when the field is null and
        /// re-adds the AccessToken header on every read, so a token restored from storage is
        /// applied before the next request. It returns null when no card is stored.
        /// </summary>
        public LoyaltyOffline Client
        {
            get
            {
                if (_Client == null)
                    LoadSavedCard();
                if (_Client?.AccessToken != null)
                    http.AddHeader("AccessToken", _Client.AccessToken);
                return _Client;
            }
        }
        /// <summary>
        /// Separate 30-second caches for the two statistic endpoints, stamped through CacheTime
        /// when fetched.
        /// </summary>
        private CardStatistic _cardStatistic;
        private CardStatistic _cardStatisticDiscounts;
        /// <summary>
        /// Voucher cache read by GetClientVouchersObject; set to null by every voucher activation
        /// or creation so the next read fetches fresh data.
        /// </summary>
        private VouchersObject _vouchersObject;
        public Loyalty(int storeExternalId, string tokenApp, int codEmpresa, Manager manager)
        {
            StoreExternalId = storeExternalId;
            TokenApp = tokenApp;
            this.Manager = manager; // !IMPORTANTE, Dá loop na chamada caso nao esteja referenciada para o Manager
            this.CodEmpresa = codEmpresa;
            // Only the base address is given here; the StoreExternalId and TokenApp headers are
            // added next, before any request can be made.
            http = new HTTPUtils(url, null, null, false, false, null, null);
            http.AddHeader("StoreExternalId", StoreExternalId.ToString());
            http.AddHeader("TokenApp", TokenApp);
            // Restores the stored card, but the AccessToken header is only added once the Client
            // property is read or a login or registration method runs.
            LoadSavedCard();
        }

        /// <summary>
        /// Obtem da Memoria o Cartão
        /// </summary>
        public void LoadSavedCard()
        {
            // Replaces the in-memory card with whatever is stored under "loyaltyCard", discarding
            // any card held in _Client.
            _Client = Utils.Deserialize<LoyaltyOffline>(StorageUtils.KeyChainUtils.GetKey("loyaltyCard"));
        }

        /// <summary>
        /// Writes the same key LoadSavedCard reads and returns the storage call's success flag;
        /// none of the callers in this class check it.
        /// </summary>
        protected bool SaveCard(LoyaltyOffline card)
        {
            return StorageUtils.KeyChainUtils.SetKey("loyaltyCard", Utils.Serialize(card));
        }
        /// <summary>
        /// Removes the stored card; only Logout calls it.
        /// </summary>
        protected bool DeleteCard()
        {
            return StorageUtils.KeyChainUtils.DeleteKey("loyaltyCard");
        }
        /// <summary>
        /// Reads the token through the Client property, which reloads a saved card when needed and
        /// sets the header before the request.
        /// </summary>
        public LoyaltyClient GetCardInfo()
        {
            return GetCardInfo(Client.AccessToken);
        }
        /// <summary>
        /// After the first successful lookup the name is served from ClientName without a request.
        /// With no token it returns null without calling the service, and any failure also returns
        /// null. Logout clears the cached name and UpdateCardInfo overwrites it.
        /// </summary>
        public string GetClientName()
        {
            try
            {
                if (ClientName != null)
                    return ClientName;
                if (Client?.AccessToken == null)
                    return null;
                // Goes through GetCardInfo(string), so this lookup also replaces and re-saves the
                // stored card.
                var LoyaltyCli = GetCardInfo();
                ClientName = LoyaltyCli.Nome;
                return ClientName;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Sets the token header, fetches the account and maps the service's upper-case fields onto
        /// a LoyaltyClient, turning every missing consent flag into false through
        /// GetValueOrDefault. On success it also replaces _Client with a slim record and saves it;
        /// any exception returns null.
        /// </summary>
        public LoyaltyClient GetCardInfo(string accessToken)
        {
            try
            {
                // The header is left in place after the call, so later requests use this token
                // even when it differs from the stored card's.
                http.AddHeader("AccessToken", accessToken);
                var response = Utils.Deserialize<LoyaltyClientInfo>(http.getRestResponse("Account/GetCardInfo"));
                var loyaltyClient = new LoyaltyClient
                {
                    CodCartao = response.COD_CARTAO,
                    AccessToken = response.AccessToken,
                    Contribuinte = response.NUMCONTR,
                    Dn = response.DATA_NASCIMENTO,
                    Email = response.EMAIL,
                    Nome = response.NOME,
                    Sexo = response.SEXO,
                    Telemovel = response.TELEFONE,
                    CP = response.COD_POSTAL,
                    Localidade = response.LOCALIDADE,
                    Rua = response.RUA,
                    ACEITA_EMAIL_MARKETING = response.ACEITA_EMAIL_MARKETING.GetValueOrDefault(),
                    ACEITA_EMAIL_PRIVACIDADE = response.ACEITA_EMAIL_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_POLITICA_MARKETING = response.ACEITA_POLITICA_MARKETING.GetValueOrDefault(),
                    ACEITA_POLITICA_PRIVACIDADE = response.ACEITA_POLITICA_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_POSTAL_MARKETING = response.ACEITA_POSTAL_MARKETING.GetValueOrDefault(),
                    ACEITA_POSTAL_PRIVACIDADE = response.ACEITA_POSTAL_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_SMS_MARKETING = response.ACEITA_SMS_MARKETING.GetValueOrDefault(),
                    ACEITA_SMS_PRIVACIDADE = response.ACEITA_SMS_PRIVACIDADE.GetValueOrDefault(),
                    ACEITA_TELEFONE_MARKETING = response.ACEITA_TELEFONE_MARKETING.GetValueOrDefault(),
                    ACEITA_TELEFONE_PRIVACIDADE = response.ACEITA_TELEFONE_PRIVACIDADE.GetValueOrDefault(),
                    Facebook = response.Facebook,
                    Instagram = response.Instagram,
                    Twitter = response.Twitter,
                    DateImported = response.RECUPERADO_DATA
                };
                // Only card code, token, name and import date are kept offline; the rest of the
                // profile is returned to the caller but not stored.
                _Client = new LoyaltyOffline
                {
                    CodCartao = loyaltyClient.CodCartao,
                    AccessToken = loyaltyClient.AccessToken,
                    Nome = loyaltyClient.Nome,
                    DateImported = response.RECUPERADO_DATA
                };
                // Passing the Client property rather than the field also re-adds the header from
                // the token the service just returned.
                SaveCard(Client);
                return loyaltyClient;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// PUTs the whole card as JSON, serialized with Json.NET rather than Utils.Serialize. The
        /// parsed response is thrown away, but a failed request or parse still lands in the catch
        /// and returns false. Only a successful update refreshes the cached client name.
        /// </summary>
        public bool UpdateCardInfo(LoyaltyClient card)
        {
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(card), Encoding.UTF8, "application/json");
                Utils.Deserialize<List<KeyValue>>(http.putRestResponse("Account/UserInfo", httpContent, false));

                ClientName = card.Nome;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool ChangeAccountEmail(string email)
        {
            try
            {
                // The new email is URL-encoded; the response body is ignored and any exception
                // returns false.
                http.getRestResponse("Account/ChangeAccountEmail?NewEmail=" + WebUtility.UrlEncode(email));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Drops the token header first, then clears the CMS list in place, deletes the stored card
        /// and resets every per-user cache. After this the Client getter finds nothing in storage
        /// and returns null.
        /// </summary>
        public void Logout()
        {
            http.RemoveHeader("AccessToken");
            if (AllCMS != null)
                AllCMS.Clear();
            DeleteCard();
            _vouchersObject = null;
            ClientName = null;
            _Client = null;
            _cardStatistic = null;
            _cardStatisticDiscounts = null;
        }
        #region UserRegister

        /// <summary>
        /// codCard is placed in the query without encoding. Returns the card code and passes the
        /// token out; any failure returns null and leaves token null. RegisterUser calls this with
        /// the user's phone number.
        /// </summary>
        public string GetCardAndToken(string codCard, out string token)
        {
            token = null;
            try
            {
                var response = Utils.Deserialize<CardAndToken>(http.getRestResponse($"Card/GetCardAndToken?codCard={codCard}"));
                token = response.AccessToken;
                return response.CodCard;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// With a card already found for the phone, it sets the password and optionally updates
        /// consents on that card. Otherwise it creates an account and stores the returned token and
        /// card code. For example, an existing card with AcceptMarketingCommunication true and
        /// AcceptPrivacyPolicy null ends with all five marketing flags true and all five privacy
        /// flags false.
        /// </summary>
        public bool RegisterUser(UserLoginRegister userRegister, out string accessToken, bool autocreateCard = false, string lowerLimit = null, string hightLimit = null)
        {
            accessToken = null;
            string codCard = null;
            // With autocreateCard the phone lookup is skipped, codCard stays null and registration
            // always takes the create branch.
            if (!autocreateCard)
                codCard = GetCardAndToken(userRegister.PhoneNumber, out accessToken);
            if (codCard != null)
            {
                //Já Existe o Cartao
                var loyaltyClient = GetCardInfo(accessToken);
                // The password is set before consents, so a consent update that fails still leaves
                // the new password in place.
                if (!SetPassword(userRegister.Password, accessToken))
                    return false;
                // Consents are rewritten only when at least one flag was supplied; a flag left
                // null is stored as false rather than kept as it was.
                if (userRegister.AcceptMarketingCommunication != null || userRegister.AcceptPrivacyPolicy != null)
                {
                    if (loyaltyClient == null)
                        return false;
                    loyaltyClient.ACEITA_EMAIL_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    loyaltyClient.ACEITA_POLITICA_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    loyaltyClient.ACEITA_POSTAL_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    loyaltyClient.ACEITA_SMS_MARKETING = userRegister.AcceptMarketingCommunication ?? false;
                    loyaltyClient.ACEITA_TELEFONE_MARKETING = userRegister.AcceptMarketingCommunication ?? false;

                    loyaltyClient.ACEITA_EMAIL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    loyaltyClient.ACEITA_POLITICA_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    loyaltyClient.ACEITA_POSTAL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    loyaltyClient.ACEITA_SMS_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;
                    loyaltyClient.ACEITA_TELEFONE_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false;

                    loyaltyClient.APLICAR_RGPD = true;
                    if (!UpdateCardInfo(loyaltyClient))
                        return false;

                }


                // Succeeds even when GetCardInfo returned null, as long as no consent flags were
                // supplied.
                return true;
            }
            else
            {
                //Não Existe Faz o Register
                try
                {
                    // A missing birthdate is sent as DateTime.MinValue. APLICAR_RGPD is true only
                    // when at least one consent flag was supplied, unlike the existing-card path,
                    // which always sets it when it updates consents.
                    var registerData = new LoyaltyClient
                    {
                        Contribuinte = userRegister.TaxID,
                        Dn = userRegister.Birthdate ?? DateTime.MinValue,
                        Email = userRegister.Email,
                        Nome = userRegister.Name,
                        Password = userRegister.Password,
                        Sexo = userRegister.Sex,
                        Telemovel = userRegister.PhoneNumber,
                        CP = userRegister.ZipCode,
                        Localidade = userRegister.City,
                        ACEITA_EMAIL_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                        ACEITA_POLITICA_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                        ACEITA_POSTAL_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                        ACEITA_SMS_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                        ACEITA_TELEFONE_MARKETING = userRegister.AcceptMarketingCommunication ?? false,
                        ACEITA_EMAIL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                        ACEITA_POLITICA_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                        ACEITA_POSTAL_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                        ACEITA_SMS_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                        ACEITA_TELEFONE_PRIVACIDADE = userRegister.AcceptPrivacyPolicy ?? false,
                        APLICAR_RGPD = (userRegister.AcceptPrivacyPolicy != null || userRegister.AcceptMarketingCommunication != null),
                        INDICATIVO_PAIS = userRegister.PhoneCountryCode,
                        LinkEmailAccount = userRegister.LinkEmailAccount ?? false
                    };
                    HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(registerData), Encoding.UTF8, "application/json");

                    string val;
                    // Auto-created cards use Account/Register with the card number range in the
                    // query, unencoded and empty when the limits are null; phone accounts use
                    // AccountWithPhone/Register.
                    if (autocreateCard)
                        val = http.postRestResponse($"Account/Register?lowerLimitCard={lowerLimit}&higherLimitCard={hightLimit}", httpContent, false);
                    else
                        val = http.postRestResponse($"AccountWithPhone/Register", httpContent, false);
                    // The token and card code come from the entry keyed "LKA_CLIENTES". If that
                    // entry is absent, FirstOrDefault yields null, the dereference throws and the
                    // method returns false.
                    var response = Utils.Deserialize<List<KeyValue>>(val);
                    accessToken = response.Where(x => x.Key == "LKA_CLIENTES").FirstOrDefault().Value.AccessToken;
                    string codCartao = response.Where(x => x.Key == "LKA_CLIENTES").FirstOrDefault().Value.COD_CARTAO;
                    _Client = new LoyaltyOffline
                    {
                        AccessToken = accessToken,
                        CodCartao = codCartao
                    };
                    // Reading the Client property here is what puts the new token into the request
                    // headers.
                    SaveCard(Client);
                    return true;
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Sets the token header for this and every later request, then posts the URL-encoded
        /// password in the query with no body. Returns true when no exception occurs.
        /// </summary>
        public bool SetPassword(string password, string accessToken)
        {
            try
            {
                http.AddHeader("AccessToken", accessToken);
                http.postRestResponse($"Account/SetPassword?password={WebUtility.UrlEncode(password)}", null, false);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Surrounding quotes are stripped from the response. "0" returns true; any other text
        /// becomes validationCode and the method returns false. For example, a body of "\"5821\""
        /// gives validationCode 5821 and false. On failure it returns false with an empty code.
        /// Phone, country code and hash are sent unencoded.
        /// </summary>
        public bool UsersExist(string phone, out string validationCode, string countryCode = null, string hash = null, int pinSize = 4)
        {
            validationCode = "";
            try
            {
                var url = $"AccountWithPhone/SecurityValidationCode?telemovel={phone}";
                if (!string.IsNullOrEmpty(countryCode))
                    url += $"&countrycode={countryCode}";
                if (!string.IsNullOrEmpty(hash))
                    url += $"&hash={hash}";
                // The default pin size of 4 is never sent; only other sizes add the pinSize
                // parameter.
                if (pinSize != 4)
                    url += $"&pinSize={pinSize}";
                var response = http.getRestResponse(url);
                if (response.Replace("\"", "") == "0")
                    return true;
                else
                    validationCode = response.Replace("\"", "");
            }
            catch
            {
                // Erro, deve enviar o user para a app informativa
            }
            return false;
        }

        /// <summary>
        /// Same convention as UsersExist: a quote-stripped "0" means true, anything else is
        /// returned as the code, and an error leaves an empty code and returns false.
        /// </summary>
        public bool UsersExistEmail(string email, out string validationCode)
        {
            validationCode = "";
            try
            {
                var respEmail = http.getRestResponse($"Account/SecurityValidationCode?email={WebUtility.UrlEncode(email)}");
                if (respEmail.Replace("\"", "") == "0")
                    return true;
                else
                    validationCode = respEmail.Replace("\"", "");
            }
            catch
            {
                //Erro não faz nada, vai dar erro no login etc.
            }
            return false;
        }
        /// <summary>
        /// Requests a code with the fixed authtype=2 and returns the body with its quotes removed,
        /// or null on failure.
        /// </summary>
        public string SendSecurityValidationCode(string phone)
        {
            try
            {
                var response = http.getRestResponse($"AccountWithPhone/SecurityValidationCode?telemovel={phone}&authtype=2");
                return response.Replace("\"", "");

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Delegates to UsersExist and ignores its bool, so it returns an empty string when that
        /// call answers "0" or fails, and the code otherwise.
        /// </summary>
        public string ReSendSecurityValidationCode(string phone, int pinSize = 4)
        {

            var validationCode = "";
            UsersExist(phone, out validationCode, null, null, pinSize);
            return validationCode;
        }
        /// <summary>
        /// True only when the request does not throw; the response body is ignored.
        /// </summary>
        public bool CardAvailable(string phone)
        {
            try
            {
                http.getRestResponse($"Card/CardAvailable?card={phone}");
                return true;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// After the change, GetCardInfo refreshes and re-saves the stored card under the current
        /// token; a failed refresh is ignored and the raw response is still returned. Null on any
        /// exception.
        /// </summary>
        public string ChangeCardNumber(string newCardNumber)
        {
            try
            {
                var response = http.postRestResponse($"Card/ChangeCardNumber?newCardNumber={newCardNumber}", null, false);
                GetCardInfo();
                return response;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Sends the current and new password as JSON through a PUT and returns Ok unless the
        /// request throws, in which case it returns Error.
        /// </summary>
        public ChangePasswordResult ChangePassword(string oldPassword, string newPassword)
        {
            try
            {
                var changePasswordObj = new ChangePasswordObj { currentPassword = oldPassword, newPassword = newPassword };
                var httpContent = new StringContent(Utils.Serialize(changePasswordObj), Encoding.UTF8, "application/json");

                var response = http.putRestResponse($"Account/ChangePassword", httpContent, false);
            }
            catch (Exception e)
            {
                return ChangePasswordResult.Error;
            }
            return ChangePasswordResult.Ok;
        }
        /// <summary>
        /// The code travels in the currentPassword field, together with the card number, to the
        /// code-based endpoint; results follow the same rule as the other overload.
        /// </summary>
        public ChangePasswordResult ChangePassword(string card, string code, string newPassword)
        {
            try
            {
                var changePasswordObj = new ChangePasswordObj { currentPassword = code, newPassword = newPassword, codCard = card };
                var httpContent = new StringContent(Utils.Serialize(changePasswordObj), Encoding.UTF8, "application/json");

                var response = http.putRestResponse($"Account/ChangePasswordWithCode", httpContent, false);
            }
            catch (Exception e)
            {
                return ChangePasswordResult.Error;
            }
            return ChangePasswordResult.Ok;
        }
        #endregion

        #region Login
        /// <summary>
        /// Logs the card in, lets Manager bind it to a local profile, saves the card and sets the
        /// token header. When no local profile exists, it registers a placeholder local user and
        /// returns the outcome of a second local login. Otherwise it returns true; any exception
        /// returns false.
        /// </summary>
        public bool Login(string username, string password)
        {
            string url = $"Card/Login?card={WebUtility.UrlEncode(username)}&password={WebUtility.UrlEncode(password)}";
            try
            {
                var response = Utils.Deserialize<CardAndToken>(http.getRestResponse(url));
                // Manager is told about the token before this class stores the card, and its
                // answer decides whether a placeholder user is needed.
                var hasLocalProfile = Manager.UserLoginFromLoyalty(response.AccessToken, response.CodCard);
                _Client = new LoyaltyOffline { AccessToken = response.AccessToken, CodCartao = response.CodCard };
                SaveCard(_Client);
                http.AddHeader("AccessToken", _Client.AccessToken);

                if (!hasLocalProfile)
                {
                    //Cria um User Local para associar o Cartão, sem user/password Fake
                    var userRegister = new UserLoginRegister
                    {
                        Username = "_" + DateTime.Now.Ticks.ToString(), //O User legitimo vai ser o mesmo de sempre
                        LoyaltyCard = response.CodCard,
                        LoyaltyCardToken = response.AccessToken,
                        PhoneNumber = username,
                        Password = DateTime.Now.Ticks.ToString()
                    };
                    // The registration result is not checked; success is judged only by the second
                    // UserLoginFromLoyalty call.
                    Manager.UserRegister(userRegister, false, null, null);
                    return Manager.UserLoginFromLoyalty(response.AccessToken, response.CodCard);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Resolves the card number for the email and then runs Login with it; an empty or missing
        /// card returns false without trying to log in.
        /// </summary>
        public bool LoginWithEmail(string email, string password)
        {
            string url = $"Card/GetCardForEmail?Email={WebUtility.UrlEncode(email)}";
            try
            {
                var card = Utils.Deserialize<string>(http.getRestResponse(url));
                if (!string.IsNullOrEmpty(card))
                    return Login(card, password);
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same as LoginWithEmail but looks the card up by phone; phone and country code go into
        /// the query unencoded.
        /// </summary>
        public bool LoginWithPhone(string Phone, string password, string CountryCode = null)
        {
            string url = $"Card/GetCardForPhone?Phone={Phone}";
            if (!string.IsNullOrEmpty(CountryCode))
                url += $"&CountryCode={CountryCode}";
            try
            {
                var card = Utils.Deserialize<string>(http.getRestResponse(url));
                if (!string.IsNullOrEmpty(card))
                    return Login(card, password);
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// hash and ResetLength are appended only when supplied; true when the request does not
        /// throw.
        /// </summary>
        public bool UserResetPasswordSms(string phone, string hash = null, int? resetLength = null)
        {
            try
            {
                var url = $"Account/ResetPasswordSMS?phone={phone}";
                if (!string.IsNullOrEmpty(hash))
                    url += $"&hash={hash}";
                if (resetLength != null)
                    url += $"&ResetLength={resetLength}";
                http.getRestResponse(url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Card-specific SMS reset; the country code is added only when not empty.
        /// </summary>
        public bool UserResetPasswordSmsForCard(string phone, string CountryCode = null)
        {
            string url = $"Account/ResetPasswordCardSMS?phone={phone}";
            if (!string.IsNullOrEmpty(CountryCode))
                url += $"&CountryCode={CountryCode}";
            try
            {
                http.getRestResponse(url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The email is URL-encoded; the result reflects only whether the request threw.
        /// </summary>
        public bool UserResetPasswordEmail(string email)
        {
            string url = $"Account/ResetPassword?email={WebUtility.UrlEncode(email)}";
            try
            {
                http.getRestResponse(url);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        public bool SendLinkEmailAccountToken(string email)
        {
            try
            {
                // The JSON body is a single "email" property built from a string template rather
                // than a serializer.
                var httpContent = new StringContent($@"
                    {{
                        ""email"": ""{email}""
                    }}
                ", Encoding.UTF8, "application/json");
                http.postRestResponse("Account/SendLinkEmailAccountToken", httpContent, false);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as LoginWithPhone without logging in; returns the deserialized card number
        /// or null on failure.
        /// </summary>
        public string GetCardForPhone(string phone, string countrycode = null)
        {

            var url = $"Card/GetCardForPhone?Phone={phone}";
            if (!string.IsNullOrEmpty(countrycode))
                url += $"&CountryCode={countrycode}";
            try
            {
                var resp = http.getRestResponse(url);
                return Utils.Deserialize<string>(resp);

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The email-based counterpart of GetCardForPhone, with the email URL-encoded.
        /// </summary>
        public string GetCardForEmail(string email)
        {
            var url = $"Card/GetCardForEmail?Email={WebUtility.UrlEncode(email)}";
            try
            {
                var resp = http.getRestResponse(url);
                return Utils.Deserialize<string>(resp);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        public bool UpdateClientInformation()
        {
            return false;
        }

        /// <summary>
        /// Asks for survey id in the current language locale and returns its questions, or null on
        /// any failure.
        /// </summary>
        public List<Pergunta> GetSurveyQuestions(int id)
        {
            try
            {
                var response = Utils.Deserialize<Questionario>(http.getRestResponse($"Surveys?id={id}&idioma={Manager.CurrentLanguage.Locale}"));
                return response.Perguntas;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the card code through Client, so with no stored card the null dereference is
        /// caught and false is returned.
        /// </summary>
        public bool SendSurveyResponse(List<Resposta> respostas)
        {
            try
            {
                var body = new SurveyAnswerBulk { CodCartao = Client.CodCartao, Respostas = respostas };
                HttpContent httpContent = new StringContent(Utils.Serialize(body), Encoding.UTF8, "application/json");
                http.postRestResponse("Surveys/Bulk", httpContent, false);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        /// <summary>
        /// Fetches one page of up to 1000 stores for CodEmpresa and attaches the matching local
        /// store to each entry that has a booking_loja_id. Only a successful result is cached; on
        /// failure an empty list is returned uncached, so the next call tries again.
        /// </summary>
        public List<StoreL> GetStores()
        {
            try
            {
                if (stores != null)
                    return stores;
                var allstores = Utils.Deserialize<StoresResponse>(http.getRestResponse($"Stores/v2/all?perPage=1000&codEmpresa={CodEmpresa}")).Items;
                // Pesquisar na lista que recebemos do loyalty, se o booking_loja_id dessa lista
                // existir entao associar a loja local correspondente ao objeto loyalty
                if (allstores.Where(l => l.booking_loja_id != null).Count() > 0)
                {
                    // .Result blocks the calling thread until Manager finishes loading local
                    // stores.
                    var localStores = Manager.GetAllStores(true).Result;
                    foreach (var loyaltyStore in allstores.Where(l => l.booking_loja_id != null))
                    {
                        // A loyalty store whose booking id has no local match gets a null Store.
                        loyaltyStore.Store= localStores.Where(x => x.store.StoreID == loyaltyStore.booking_loja_id.Value).FirstOrDefault();
                    }
                }
                stores = allstores;
                return stores;
            }
            catch (Exception e)
            {
                return new List<StoreL>();
            }
        }
        /// <summary>
        /// Cached after the first success regardless of language, so a later locale change still
        /// returns brands fetched in the earlier language. Errors return an uncached empty list.
        /// </summary>
        public List<BrandL> GetSBrands()
        {
            try
            {
                if (Brands != null)
                    return Brands;
                var response = http.getRestResponse($"Brands/getall?idioma={Manager.CurrentLanguage.Locale}");

                var allbrands = Utils.Deserialize<BrandsResponse>(response).Items;

                Brands = allbrands;
                return Brands;
            }
            catch (Exception e)
            {
                return new List<BrandL>();
            }
        }
        /// <summary>
        /// An empty cached list counts as no cache and triggers a new fetch. The card code from the
        /// user profile is added to the query only when the profile has one.
        /// </summary>
        private List<Cms> GetAllCMS()
        {
            string url = null;
            string responsestring = null;
            if (AllCMS != null && AllCMS.Count > 0)
            {
                //Return da cache
                return AllCMS;
            }
            else
            {
                try
                {
                    var CodCard = Manager.GetUserProfile()?.ExternalCardID;
                    if (CodCard == null)
                        url = $"Cms?idioma={Manager.CurrentLanguage.Locale}";
                    else
                        url = $"Cms?idioma={Manager.CurrentLanguage.Locale}&codCard={CodCard}";
                    responsestring = http.getRestResponse(url);

                    AllCMS = Utils.Deserialize<CmsResponse>(responsestring).Items;
                    return AllCMS;
                }
                catch
                {
                    // Callers run LINQ on this result, so a null here throws inside their own try
                    // and they also return null.
                    return null;
                }

            }
        }

        /// <summary>
        /// Children of parentID taken from the full CMS list, which is fetched on first use.
        /// </summary>
        public List<Cms> GetCMS(int parentID)
        {
            try
            {
                var children = GetAllCMS().Where(x => x.ParentId == parentID).ToList();
                return children.ToList();
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// First CMS entry with this id, or null when none matches or loading failed.
        /// </summary>
        public Cms GetCMSByID(int id)
        {
            try
            {
                var children = GetAllCMS().Where(x => x.Id == id).FirstOrDefault();
                return children;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// The service's point total, deserialized as a nullable int; null on failure.
        /// </summary>
        public int? Getpoints()
        {
            try
            {
                return Utils.Deserialize<int?>(http.getRestResponse("GetPoints"));

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Points converted by the service into a decimal amount; null on failure.
        /// </summary>
        public decimal? GetConvertedPoints()
        {
            try
            {
                return Utils.Deserialize<decimal?>(http.getRestResponse("GetConvertedPoints"));

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// An empty body yields a blank Ranking, while an exception yields null, so callers must
        /// handle both.
        /// </summary>
        public Ranking GetCurrentRanking()
        {
            try
            {
                var response = Utils.Deserialize<Ranking>(http.getRestResponse("Ranking/Position"));
                if (response == null)
                {
                    return new Ranking();
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Cached for 30 seconds unless forceRefresh is set. For example, data fetched at 12:00:00
        /// is reused by a call at 12:00:20 and refetched at 12:00:31. A null response returns a
        /// blank object without touching the cache, and an exception returns null.
        /// </summary>
        public CardStatistic GetCardStatistic(bool forceRefresh = false)
        {
            try
            {
                //Caching
                if (_cardStatistic != null)
                {
                    if (_cardStatistic.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _cardStatistic;
                }
                //Vai buscar
                var response = Utils.Deserialize<CardStatistic>(http.getRestResponse("card/CardStatistic"));
                if (response == null)
                {
                    return new CardStatistic();
                }
                _cardStatistic = response;
                _cardStatistic.CacheTime = DateTime.Now;
                return _cardStatistic;

            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Same 30-second caching as GetCardStatistic on a separate field, but errors return a
        /// blank CardStatistic instead of null.
        /// </summary>
        public CardStatistic GetCardStatisticDiscounts(bool forceRefresh = false)
        {
            try
            {
                //Caching
                if (_cardStatisticDiscounts != null)
                {
                    if (_cardStatisticDiscounts.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _cardStatisticDiscounts;
                }
                //Vai buscar
                var response = Utils.Deserialize<CardStatistic>(http.getRestResponse("card/CardStatisticDiscounts"));
                if (response == null)
                {
                    return new CardStatistic();
                }
                _cardStatisticDiscounts = response;
                _cardStatisticDiscounts.CacheTime = DateTime.Now;
                return _cardStatisticDiscounts;

            }
            catch
            {
                return new CardStatistic();
            }
        }
        /// <summary>
        /// Asks for a page of 10 transactions, optionally starting at transactionID and from
        /// minDate formatted as year-month-day, then sorts them newest first by DATAHORA locally.
        /// Returns an empty list on an empty body or on errors.
        /// </summary>
        public List<LoyaltyTransaction> GetTransactions(decimal? transactionID = null, DateTime? minDate = null)
        {
            string url = "Transactions/CardTransactions?perPage=10";
            if (transactionID != null)
            {
                url += "&transactionID=" + transactionID.ToString();
            }
            if (minDate != null)
            {
                url += "&startDate=" + minDate.Value.ToString("yyyy-MM-dd");
            }
            try
            {
                var response = Utils.Deserialize<TransactionsResponse>(http.getRestResponse(url));
                if (response == null)
                {
                    return new List<LoyaltyTransaction>();
                }
                return response.Items.OrderByDescending(t => t.DATAHORA).ToList();
            }
            catch
            {
                return new List<LoyaltyTransaction>();
            }
        }

        /// <summary>
        /// Same paging, filters and ordering as GetTransactions, with ItemsDetails=true so each
        /// transaction carries its item details.
        /// </summary>
        public List<LoyaltyTransaction> GetTransactionsWithItemsDetails(decimal? transactionID = null, DateTime? minDate = null)
        {
            string url = "Transactions/CardTransactions?perPage=10&ItemsDetails=true";
            if (transactionID != null)
            {
                url += "&transactionID=" + transactionID.ToString();
            }
            if (minDate != null)
            {
                url += "&startDate=" + minDate.Value.ToString("yyyy-MM-dd");
            }
            try
            {
                TransactionsResponse response = Utils.Deserialize<TransactionsResponse>(http.getRestResponse(url));
                if (response == null)
                {
                    return new List<LoyaltyTransaction>();
                }
                return response.Items.OrderByDescending(t => t.DATAHORA).ToList();
            }
            catch
            {
                return new List<LoyaltyTransaction>();
            }
        }
        /// <summary>
        /// An empty body becomes an empty list, but a failed request returns null.
        /// </summary>
        public List<PromotionVoucher> GetPromotionVouchers()
        {
            try
            {
                var response = Utils.Deserialize<List<PromotionVoucher>>(http.getRestResponse("Vouchers/PromotionVoucherClientList"));
                if (response == null)
                {
                    return new List<PromotionVoucher>();
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Same null handling as GetPromotionVouchers: an empty list for an empty body, null for an
        /// error.
        /// </summary>
        public List<ClientVoucher> GetVoucherClientList()
        {
            try
            {
                var response = Utils.Deserialize<List<ClientVoucher>>(http.getRestResponse("Vouchers/VoucherClientList"));
                if (response == null)
                {
                    return new List<ClientVoucher>();
                }
                return response;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns at most iTop redeemed vouchers, 10 by default; null on error.
        /// </summary>
        public List<ClientVoucher> GetVoucherClientListRedeemed(int iTop = 10)
        {
            try
            {
                var response = Utils.Deserialize<List<ClientVoucher>>(http.getRestResponse($"Vouchers/VoucherClientListRedeemed?Top={iTop}"));
                if (response == null)
                {
                    return new List<ClientVoucher>();
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// inactive is sent only when false, appearing as "inactivo=False". Success clears the
        /// voucher cache. On an HTTPException the message body is parsed as JSON and its ErrorCode
        /// is cast to ActiveVoucherResult, so a code of 2 yields PromotionCodeAllreadyUsed.
        /// Anything unparsable, or any other exception, yields Error.
        /// </summary>
        public ActiveVoucherResult CreateForExternalVoucher(string externalVoucherCode, bool inactive = true)
        {
            try
            {
                var userprofile = Manager.GetUserProfile();
                var url = $"Vouchers/CreateForExternalVoucher?externalVoucherCode={externalVoucherCode}";

                if (inactive != true) //Assumimos um valor default de true se nao for fornecido nenhum valor
                {
                    url += $"&inactivo={inactive}";
                } 
                http.postRestResponse(url, null, false);
                _vouchersObject = null;
                return ActiveVoucherResult.Ok;
            }
            catch (HTTPException htpe)
            {
                try
                {
                    var jo = JObject.Parse(htpe.MessageException);
                    return (ActiveVoucherResult)(int)jo["ErrorCode"];
                }
                catch
                {
                    return ActiveVoucherResult.Error;
                }

            }
            catch (Exception e)
            {
                return ActiveVoucherResult.Error;
            }
        }

        /// <summary>
        /// Activates a promotion voucher by code and clears the voucher cache so the next read sees
        /// the change.
        /// </summary>
        public bool ActivePromotionVoucher(long codVoucher)
        {
            try
            {
                var userprofile = Manager.GetUserProfile();
                http.postRestResponse("Vouchers/ActivePromotionVoucher?codVale=" + codVoucher.ToString(), null, false);
                _vouchersObject = null;
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// An empty body becomes an empty list; an error returns null.
        /// </summary>
        public List<ExternalCard> GetExternalCards()
        {
            try
            {
                var response = Utils.Deserialize<List<ExternalCard>>(http.getRestResponse("card/ExternalCardList"));
                if (response == null)
                {
                    return new List<ExternalCard>();
                }
                return response;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Vincula um cartão externo a Conta do Cliente
        /// </summary>
        public bool LinkExternalCard(string externalCard)
        {
            try
            {
                var userprofile = Manager.GetUserProfile();
                // True whenever the POST does not throw; the response is not inspected.
                var response = http.postRestResponse($"card/LinkExternalCard?externalCard={externalCard}", null, false);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// A null response gives null, otherwise the body is read as a bool; errors also give null,
        /// so null means unknown rather than false.
        /// </summary>
        public bool? GetMBWay()
        {
            try
            {
                var resp = http.getRestResponse($"Card/GetCardMBway");
                if (resp == null)
                    return null;
                return Utils.Deserialize<bool>(resp);

            }
            catch
            {
                return null;
            }
        }
        public bool SetMBWay(bool status)
        {
            try
            {
                // The flag is sent as lower-case "true" or "false" in the query.
                http.postRestResponse("Card/SetCardMBway?MbWay=" + (status ? "true" : "false"), null, false);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ForgetClient()
        {
            try
            {
                // Only the remote call is made; the stored card, token header and caches stay as
                // they are.
                http.postRestResponse("Card/ForgetCard", null, false);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public TransactionsResume GetTransactionsTopDays(int TopDays = 10)
        {
            try
            {
                // Errors and empty bodies both return a blank TransactionsResume, so this never
                // returns null.
                var response = Utils.Deserialize<TransactionsResume>(http.getRestResponse("Transactions/CardTransactionsTopDays?TopDays=" + TopDays.ToString()));
                if (response == null)
                {
                    return new TransactionsResume();
                }
                return response;
            }
            catch
            {
                return new TransactionsResume();
            }
        }
        /// <summary>
        /// Two cache windows apply. Without forceRefresh, data younger than 30 seconds is reused.
        /// Even when forced, data younger than 2 seconds is reused. For example, after a fetch at
        /// t=0, a forced call at t=1 gets the cache, a forced call at t=3 refetches, and an
        /// unforced call at t=20 gets the cache. A null response returns null and leaves the old
        /// cache in place.
        /// </summary>
        public VouchersObject GetClientVouchersObject(bool forceRefresh)
        {
            try
            {
                //Caching
                if (_vouchersObject != null)
                {
                    if (_vouchersObject.CacheTime.AddSeconds(30) > DateTime.Now && !forceRefresh)
                        return _vouchersObject;
                }
                //Um Hack para estar 2 segundos em memoria, até porque há diversos passos que fazem várias consultas e o cache pode ser irrelevante, a forçar refresh da app
                //um artigo pode ser vendido varias vezes com mais itens associados
                if (_vouchersObject != null)
                {
                    if (_vouchersObject.CacheTime.AddSeconds(2) > DateTime.Now)
                        return _vouchersObject;
                }

                //Vai buscar

                var response = Utils.Deserialize<VouchersObject>(http.getRestResponse("Vouchers/VoucherClientListVitaminas"));

                if (response == null)
                {
                    return null;
                }
                // The returned object and the cached one are the same instance, so changes a
                // caller makes show up in later cached reads.
                _vouchersObject = response;
                _vouchersObject.CacheTime = DateTime.Now;
                return response;
            }
            catch
            {
                return null;
            }

        }
        public VoucherUnderConstruction VoucherUnderConstruction(bool forceRefresh = false)
        {
            try
            {
                // A null vouchers object makes this throw inside the try, so the method returns
                // null.
                return GetClientVouchersObject(forceRefresh).VoucherUnderConstruction;
            }
            catch
            {
                return null;
            }

        }

        public List<ClientVoucher> GetClientVouchers(bool forceRefresh = false)
        {
            try
            {
                // Returns the vouchers from the shared cached object, with the same cache rules
                // and null on failure.
                return GetClientVouchersObject(forceRefresh).Vouchers;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Activates a client voucher by code and clears the voucher cache.
        /// </summary>
        public bool ActiveVoucher(long codVoucher)
        {
            try
            {
                var userprofile = Manager.GetUserProfile();
                http.postRestResponse("Vouchers/ActiveVoucher?codVale=" + codVoucher.ToString(), null, false);
                _vouchersObject = null;
                return true;
            }
            catch
            {
                return false;
            }
        }

        public List<LoyaltyChallenge> GetClientChallenges(bool forcerefresh = false)
        {
            try
            {
                // The query is added only when refreshing and carries the bool as "True".
                var query = forcerefresh ? $"?forcerefresh={forcerefresh}" : "";
                var response = Utils.Deserialize<List<LoyaltyChallenge>>(http.getRestResponse($"Challenges/ChallengesV2" + query));
                if (response == null)
                {
                    return new List<LoyaltyChallenge>();
                }

                return response;
            }
            catch
            {
                return null;
            }
        }

        public List<LoyaltyChallenge> GetClientChallengesByTrophies(List<long> listTrophies)
        {
            try
            {
                // Posts the trophy ids as a JSON array and returns the matching challenges, an
                // empty list for an empty body, or null on error.
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(listTrophies), Encoding.UTF8, "application/json");
                var response = Utils.Deserialize<List<LoyaltyChallenge>>(http.postRestResponse("Challenges/GetChallengeByTrophieId", httpContent, false));
                if (response == null)
                {
                    return new List<LoyaltyChallenge>();
                }

                return response;
            }
            catch
            {
                return null;
            }
        }

        public List<LoyaltyChallenge> GetClientInviteChallenges()
        {
            try
            {
                // Same result handling as the other challenge queries: an empty list for an empty
                // body, null on failure.
                var response = Utils.Deserialize<List<LoyaltyChallenge>>(http.getRestResponse("Challenges/GetChallengeInvite"));
                if (response == null)
                {
                    return new List<LoyaltyChallenge>();
                }

                return response;
            }
            catch
            {
                return null;
            }
        }

        public bool RegisterTransactionQRCode(string qrCodeId)
        {
            try
            {
                // The QR code id is appended to the query unencoded; success means the response's
                // StatusCode is 0, and any error returns false.
                var response = Utils.Deserialize<RegisterTransactionResponse>(http.postRestResponse($"Transactions?id=" + qrCodeId, null, false));
                return response.StatusCode == 0;
            }
            catch
            {
                return false;
            }
        }
        public List<PrizeResponse> GetAvailablePrizes()
        {
            try
            {
                // Errors and empty bodies both give an empty list, so callers never receive null.
                var response = Utils.Deserialize<List<PrizeResponse>>(http.getRestResponse("Prizes/ListAll"));
                if (response == null)
                {
                    return new List<PrizeResponse>();
                }

                return response;
            }
            catch
            {
                return new List<PrizeResponse>();
            }
        }
        public List<PrizeResponse> GetReferenceAvailablePrizes()
        {
            // Keeps only prizes with a non-empty ExternalReference. The final sort by Date_Start
            // is stable over a list with not-sold-off prizes first, so on equal dates those stay
            // ahead. For example, sold-off A on day 1, B on day 2 and C on day 1 end as C, A, B.
            var allprizes = GetAvailablePrizes();
            if (allprizes != null && allprizes.Any())
            {
                var orderPromoPrizes = allprizes.Where(x => !string.IsNullOrEmpty(x.ExternalReference) && x.isSoldOff == true)?.OrderBy(x => x.Date_Start)?.ToList();
                allprizes = allprizes.Where(x => !string.IsNullOrEmpty(x.ExternalReference) && x.isSoldOff != true).OrderBy(x => x.Date_Start).ToList();

                allprizes.AddRange(orderPromoPrizes);

                allprizes = allprizes.Where(x => !string.IsNullOrEmpty(x.ExternalReference)).OrderBy(x => x.Date_Start).ToList();
                return allprizes;
            }
            return new List<PrizeResponse>();
        }


        public bool RedeemPrizes(string nome, string morada, string codPostal, string localidade, string codLoja = null)
        {
            try
            {
                // Nothing is sent when Manager has no selected prizes.
                if (Manager.LoyaltyPrizesSelect == null || !Manager.LoyaltyPrizesSelect.Any())
                    return false;
                // Null name and address fields are sent as empty strings, while a null store code
                // stays null.
                var body = new PrizesModel { Prizes = new List<PrizeModel>(), Nome = nome ?? "", Morada = morada ?? "", CodPostal = codPostal ?? "", Localidade = localidade ?? "", CodLoja = codLoja };
                // Each selection key is converted to an int prize code; entries with a quantity of
                // zero or less are skipped, so a selection of only zeros still posts an empty
                // prize list.
                foreach (var item in Manager.LoyaltyPrizesSelect)
                {
                    if (item.Value > 0)
                        body.Prizes.Add(new PrizeModel { CodPremio = Convert.ToInt32(item.Key), Quantidade = item.Value });
                }

                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                http.postRestResponse("Prizes/RedeemPrizes", httpContent, false);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public int RegisterChallengeInvite(ChallengesInviteRequest request)
        {
            try
            {
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                // Returns the integer the service answers with, or -1 when the request or parse
                // fails.
                var response = Utils.Deserialize<int>(http.postRestResponse("Challenges/RegisterInvite", httpContent, false));

                return response;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        public CardPaymentInformation GetCardPayInformation()
        {
            try
            {
                var response = http.getRestResponse($"Card/GetCardPayInformation");
                // A null response returns null without parsing; errors also return null.
                if (response == null)
                    return null;
                return Utils.Deserialize<CardPaymentInformation>(response);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Para remover metodo de pagamento passar valores a null 
        /// </summary>
        public bool SetCardPayInformation(CardPaymentInformation request)
        {
            try
            {
                // Serialized with Json.NET default settings, which keep null properties, so nulled
                // fields reach the service as explicit nulls.
                HttpContent httpContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                http.postRestResponse("Card/SetCardPayInformation", httpContent, false);
            }
            catch
            {
                return false;
            }

            return true;
        }

    }
}
