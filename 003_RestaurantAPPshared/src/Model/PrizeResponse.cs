/*
 * Data shapes for prizes: ListPrizesResponse wraps an array of PrizeResponse items, each holding
 * catalogue fields and two computed properties. PrizeModel pairs a prize code with a quantity, and
 * PrizesModel gathers these with store, group and delivery fields.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp
{
    public class ListPrizesResponse
    {
        public PrizeResponse[] Prizes { get; set; }
    }

    public class PrizeResponse
    {
        public int Code { get; set; }

        public string Name { get; set; }

        public string Descricao { get; set; }

        public int Points { get; set; }

        public int Stock { get; set; }

        public string Reference { get; set; }
       
        public string Imagem_nome { get; set; }
        
        public int Cod_category { get; set; }

        public int Cod_group { get; set; }

        public int Num_Rebates_Card { get; set; }

        public int Days_Limit_Num_Rebates_Card { get; set; }
        
        public string Description_Points { get; set; }

        public DateTime Date_Start { get; set; }

        public DateTime? Date_End { get; set; }

        /// <summary>
        /// Reads the local clock on each call, so the result can change between two reads; both
        /// bounds are inclusive, and a null Date_End means the prize has no end.
        /// </summary>
        public bool isActive
        {
            get
            {
                return Date_Start <= DateTime.Now && (!Date_End.HasValue || Date_End >= DateTime.Now);
            }
        }

        /// <summary>
        /// True only when Stock is exactly zero; any other value, negative included, reads as not
        /// sold out.
        /// </summary>
        public bool isSoldOff
        {
            get
            {
                return Stock == 0;
            }
        }

        public string ExternalReference { get; set; }

        public string DefaultStoreCode { get; set; }

    }

    public class PrizeModel
    {
        public int CodPremio { get; set; }

        public int Quantidade { get; set; }
    }


    public class PrizesModel
    {
        public List<PrizeModel> Prizes { get; set; }

        public string CodLoja { get; set; }

        /// <summary>
        /// CodGrupo is nullable, while CodLoja is a string that may be null.
        /// </summary>
        public decimal? CodGrupo { get; set; }

        public string Morada { get; set; }

        public string CodPostal { get; set; }
        public string Localidade { get; set; }
        public string Nome { get; set; }
    }
}
