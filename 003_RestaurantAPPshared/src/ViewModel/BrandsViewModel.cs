/*
 * Brand data shapes: BrandL holds an id, active flag, colour, translations and images, and
 * BrandsResponse wraps a list.
 */
using RestaurantApp.Model;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp
{
    public class Traduco
    {
        public string Nome { get; set; }
    }

    public class BrandL 
    {
        public int Id { get; set; }
        public bool Ativa { get; set; }
        public string Cor { get; set; }
        public List<Traduco> Traducoes { get; set; }

        /// <summary>
        /// Name of the first translation, or null when the list is null or empty.
        /// </summary>
        public string Nome => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Nome : null;
        public List<ImageCms> Imagens { get; set; }
    }

    public class BrandsResponse
    {
        public List<BrandL> Items { get; set; }
    }
}
