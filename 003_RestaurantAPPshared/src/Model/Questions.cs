/*
 * Data shapes for surveys: a Questionario holds Pergunta items, each with translations and a
 * numeric type read through an enum. Answers go back as a SurveyAnswerBulk of Resposta items for
 * one card, each keyed by question id.
 */
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp
{
    public class PerguntaTraducao
    {
        public string Texto { get; set; }
    }

    public class Pergunta
    {
        public int Id { get; set; }
        public int PerguntaTipo { get; set; }
        public List<PerguntaTraducao> Traducoes { get; set; }

        public int Ordem { get; set; }

        /// <summary>
        /// A plain cast, so an unknown PerguntaTipo gives an enum value with no name.
        /// </summary>
        public TipoPergunta Tipo => (TipoPergunta)PerguntaTipo;

        /// <summary>
        /// Takes the text of the first translation; with a null or empty list it returns null.
        /// </summary>
        public string Texto => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Texto : null;

        public enum TipoPergunta
        {
            Multipla = 1,
            Livre = 2,
            Classificacao = 3,
            Simples = 4,
            Imagens = 5,
            /// <summary>
            /// Aliases share numbers: Texto is 2 like Livre, and Sim_Nao is 4 like Simples.
            /// </summary>
            Texto = Livre,
            Sim_Nao = Simples
        }
    }

    public class Questionario
    {
        public int Id { get; set; }
        public string IdApp { get; set; }
        public string COD_LOJA { get; set; }
        public int ID_TIPO_QUESTIONARIO { get; set; }
        public List<Pergunta> Perguntas { get; set; }
    }

    public class SurveyAnswerBulk
    {
        public string CodCartao { get; set; }
        public List<Resposta> Respostas { get; set; }
    }

    public class Resposta
    {
        public int IDPergunta { get; set; }
        public string RespostaLivre { get; set; }
        public int? Classificacao { get; set; }
        public string[] Imagens { get; set; }
        /// <summary>
        /// A nullable int array, so one answer can hold several choices and any element may be
        /// null.
        /// </summary>
        public int?[] RespostaMultipla { get; set; }
        public decimal? COD_TRANSACAO { get; set; }
    }
}
