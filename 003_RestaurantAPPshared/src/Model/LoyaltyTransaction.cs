/*
 * Data shapes for loyalty results: transactions with their item lines, paged transaction lists,
 * card statistics, vouchers, daily summaries and challenges with their targets and trophies.
 * LoyaltyTransaction, LoyaltyTransactionItem and LoyaltyTransactionItemDetail each carry a
 * COD_TRANSACCAO field of the same type. Two enums add second sets of names over existing numbers.
 * The one derived value, PromotionVoucher.ESTADOEnum, is a plain cast of the stored integer.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp
{

    public class KeyValue
    {
        public string Key { get; set; }
        /// <summary>
        /// Value is dynamic, so its members are resolved at run time and a wrong member name fails
        /// only when that line runs.
        /// </summary>
        public dynamic Value { get; set; }
    }

    public class Ranking 
    {
        public long Position { get; set; }
        public int Points { get; set; }
        public int PointsToTop { get; set; }
    }

    public class CardAndToken
    {
        public string CodCard { get; set; }
        public string AccessToken { get; set; }
    }

    public class LoyaltyTransaction
    {
        public decimal COD_TRANSACCAO { get; set; }
        public string COD_LOJA { get; set; }
        public string LOJA { get; set; }
        public DateTime DATAHORA { get; set; }
        public double Valor_compra { get; set; }
        public double Valor_pago { get; set; }
        public decimal Desconto { get; set; }
        public int Pontos { get; set; }
        public int Pontos_resgatados { get; set; }
        public int Premios_resgatados { get; set; }
        public int Vales_resgatados { get; set; }
        public int Classificacao { get; set; }
        public decimal ValorAcumulado { get; set; }
        public int? LOJAMARCAID { get; set; }
        public string HardLock { get; set; }
        public int? IXROVEX_DELIVERY { get; set; }

        /// <summary>
        /// Both lists stay null unless they are assigned.
        /// </summary>
        public List<LoyaltyTransactionItem> Items { get; set; }
        public List<LoyaltyTransactionItemDetail> ItemsDetails { get; set; }
    }

    /// <summary>
    /// Page metadata travels with one page of transactions; nothing here checks that Items.Count
    /// agrees with PageSize or TotalItemCount.
    /// </summary>
    public class TransactionsResponse
    {
        public List<LoyaltyTransaction> Items { get; set; }
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int TotalItemCount { get; set; }
    }

    public class CardStatistic
    {
        public double PointsEarned { get; set; }
        public double PointsRedeemed { get; set; }
        public int NRedeemed { get; set; }
        public double Discount { get; set; }
        /// <summary>
        /// Time stamp kept with the figures; nothing in this class compares it to the clock.
        /// </summary>
        public DateTime CacheTime { get; set; }
    }

    public class PromotionVoucher
    {
        public long COD_VALE { get; set; }
        public string VOUCHER { get; set; }
        public DateTime DATA { get; set; }
        public DateTime DATA_VALIDADE { get; set; }
        public int ESTADO { get; set; }
        /// <summary>
        /// Each alias takes the number of the member it is set to, so 2 is at once activo, ACTIVE
        /// and Used, and 1 is inactivo, INACTIVE and Valid.
        /// </summary>
        public enum ESTADOENUM
        {
            expirado = -1,
            resgatado = 0,
            inactivo = 1,
            activo = 2,
            // Names of the app (002)
            UNKNOWN = expirado,
            USED = resgatado,
            INACTIVE = inactivo,
            ACTIVE = activo,
            Used = activo,
            Valid = inactivo
        }
        /// <summary>
        /// A plain cast: an ESTADO outside -1 to 2 gives an enum value with no name instead of
        /// throwing.
        /// </summary>
        public ESTADOENUM ESTADOEnum => (ESTADOENUM)ESTADO;
        public double VALOR { get; set; }
        public int COD_TIPOVALE { get; set; }
        public string NOME { get; set; }
        public string TEXTO_VALE { get; set; }
        public string DESCRICAO { get; set; }
        public long? COD_CATEGORIA_PRODUTO { get; set; }
        public string CATEGORIA_PRODUTO_NOME { get; set; }
    }

    public class ChangePasswordObj
    {
        public string currentPassword { get; set; }
        public string newPassword { get; set; }
        public string codCard { get; set; }
    }
    public class ExternalCard
    {
        public string EXTERNAL_CARD { get; set; }
    }

    public class VouchersObject
    {
        /// <summary>
        /// Pairs the running daily purchase total and discount value with the finished vouchers and
        /// a cache time.
        /// </summary>
        public VoucherUnderConstruction VoucherUnderConstruction { get; set; }
        public List<ClientVoucher> Vouchers { get; set; }
        public double Discounts { get; set; }
        public DateTime CacheTime { get; set; }
    }

    public class VoucherUnderConstruction
    {
        public decimal ComprasAcumuladasDia { get; set; }
        public decimal ValeDesconto { get; set; }
    }

    public class ClientVoucher
    {
        public int COD_VALE { get; set; }
        public DateTime DATA { get; set; }
        /// <summary>
        /// A null DATA_VALIDADE leaves the voucher with no expiry value.
        /// </summary>
        public DateTime? DATA_VALIDADE { get; set; }
        public bool INACTIVO { get; set; }
        public decimal VALOR { get; set; }
        public int COD_TIPOVALE { get; set; }
        public string DESCRICAO { get; set; }
        public int? COD_PROMO { get; set; }
        public DateTime? DATA_RESGATE { get; set; }
        public string Marca { get; set; }
        public int? MultiMarcas { get; set; }
    }

    public class TransactionsResume
    {
        public List<ResumeDayTransaction> Resume { get; set; }
        public List<LoyaltyTransaction> Transactions { get; set; }
    }

    public class ResumeDayTransaction
    {
        public DateTime DATA { get; set; }
        public decimal VALOR_PAGO { get; set; }
        /// <summary>
        /// Nullable, unlike VALOR_PAGO, so a day can have a paid amount and no discount voucher
        /// value.
        /// </summary>
        public decimal? VALES_DESCONTO_GANHO { get; set; }
    }

    public class LoyaltyTransactionItem
    {
        /// <summary>
        /// Same field name and type as the parent transaction's COD_TRANSACCAO.
        /// </summary>
        public decimal COD_TRANSACCAO { get; set; }
        public decimal COD_CATEGORIA { get; set; }
        public int QUANTIDADE { get; set; }
        public decimal VALOR { get; set; }
    }

    public class LoyaltyTransactionItemDetail
    {
        public decimal COD_TRANSACCAO { get; set; }
        public int COD_LINHA { get; set; }
        /// <summary>
        /// Every field after COD_LINHA is nullable, so any of them may be missing on a line.
        /// </summary>
        public decimal? COD_CATEGORIA { get; set; }
        public long? COD_FAMILIA { get; set; }
        public long? COD_PRODUTO { get; set; }
        public string PRODUTO_DESC { get; set; }
        public decimal? QUANTIDADE { get; set; }
        public decimal? PRECO { get; set; }
        public decimal? TOTAL { get; set; }
        public decimal? DESCONTO { get; set; }
        public decimal? QUANTIDADE_DESCONTO { get; set; }
        public int? LINHA_NIVEL { get; set; }
        public int? PROMOCAO { get; set; }
        public int? ISPROMOCAO { get; set; }
        public int? PRODUTO_TIPO { get; set; }
        public bool? MENU_DETALHE { get; set; }
        public decimal? PONTOS_ATRIBUIDOS { get; set; }
        public decimal? PONTOS_RESGATADOS { get; set; }
        public decimal? TOTAL_LIQUIDO { get; set; }
        public decimal? DESCONTO_LIQUIDO { get; set; }
        public decimal? IVA { get; set; }
    }

    public class LoyaltyChallenge
    {
        public long Id { get; set; }
        public string External_Tag { get; set; }
        public string Title { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string CompletedInfo { get; set; }
        /// <summary>
        /// TargetCount and TargetProgress are stored separately; the class computes no completion
        /// from them, and IsCompleted is set on its own.
        /// </summary>
        public int TargetCount { get; set; }
        public int TargetProgress { get; set; }
        public int NrTimesCompleted { get; set; }
        public string Image { get; set; }
        public bool IsCompleted { get; set; }
        public int PrizePoints { get; set; }
        public int ChallengeType { get; set; }
        public long PointsToTop { get; set; }
        public int RankKevel { get; set; }
        public bool Trophie { get; set; }
        public string TrophiesImage { get; set; }
        public string TrophiesDescription { get; set; }
        public string TrophiesTag { get; set; }
        /// <summary>
        /// Three invite settings are read together: the allowed flag, the maximum count and the
        /// minimum points.
        /// </summary>
        public int invite_max { get; set; }
        public int invite_min_points { get; set; }
        public bool invite_allowed { get; set; }

        /// <summary>
        /// Declared as IEnumerable, so only enumeration is offered and they are null when not set.
        /// </summary>
        public IEnumerable<LoyaltyChallengesTargets> ChallengesTargets { get; set; }
        public IEnumerable<LoyaltyChallengesTargetCompleted> ChallengesTargetsCompleted { get; set; }
        public IEnumerable<LoyaltyChallengesTrophies> ChallengesTrophies { get; set; }        

        /// <summary>
        /// The app's names of the ChallengeType values (Loyalty.challengeTypeEnum)
        /// </summary>
        public enum ChallengeTypes
        {
            /// <summary>
            /// Each value is taken from Loyalty.challengeTypeEnum, so casting the ChallengeType
            /// integer to ChallengeTypes keeps the same number under the app's names.
            /// </summary>
            FidelityMonthlyConsumption = (int)Loyalty.challengeTypeEnum.INSTALACAO_APP,
            FidelityMonthlyRanking = (int)Loyalty.challengeTypeEnum.CAMPOS,
            MonthlyFidelityWithPosition = (int)Loyalty.challengeTypeEnum.TOP,
            FidelityFriendsCount = (int)Loyalty.challengeTypeEnum.CONVITE,
            FidelityMonthlyRankingWithPosition = (int)Loyalty.challengeTypeEnum.RANK
        }
    }

    /// <summary>
    /// Desafios do Cliente
    /// </summary>
    public class LoyaltyChallengesTargets
    {
        public int Target_Type { get; set; }
        public string Target_Description { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string FriendlyName { get; set; }        
    }

    /// <summary>
    /// Desafios do Cliente
    /// </summary>
    public class LoyaltyChallengesTargetCompleted
    {
        public int Target_Type { get; set; }
        public string Target_Description { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string FriendlyName { get; set; }
        public int Qtd { get; set; }
    }
    /// <summary>
    /// Troféus do Cliente relacionados com o Desafio
    /// </summary>
    public class LoyaltyChallengesTrophies
    {
        /// <summary>
        /// Holds two ids and a transaction code together with the points and an optional completion
        /// time.
        /// </summary>
        public long TrophieUniqueId { get; set; }
        public long TrophieId { get; set; }
        public long TransactionCode { get; set; }
        public int Points { get; set; }
        public DateTime? DateCompleted { get; set; }
    }
}
