namespace RestaurantApp
{
    /// <summary>
    /// Pedido de convite de amigo para o cliente
    /// </summary>
    public class ChallengesInviteRequest
    {
        /// <summary>
        /// Nothing here is required; ChallengeCode and GuestClientCode read 0 when omitted.
        /// </summary>
        public long ChallengeCode { get; set; }
        public string MobilePhone { get; set; }
        public string URLString { get; set; }
        public string ProposedCardCode { get; set; }
        public long GuestClientCode { get; set; }
        public string Invite_Name { get; set; }
    }
}
