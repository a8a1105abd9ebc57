/*
 * CMS data shapes: a Cms entry holds ids, ordering, a brand id, images, a highlight flag and
 * translations, and CmsResponse wraps a list. The Titulo, Titulo2, Titulo3 and Texto properties
 * all read from the first translation only.
 */
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp
{
    public class TraducaoCms
    {
        public string Titulo { get; set; }
        public string Titulo2 { get; set; }
        public string Titulo3 { get; set; }
        public string Lead { get; set; }
        public string Texto { get; set; }
    }

    public class ImageCms
    {
        public string Imagem { get; set; }
        public int Ordem { get; set; }
    }

    public class Cms
    {
        public int Id { get; set; }

        public int ParentId { get; set; }

        /// <summary>Ordem de visualização</summary>
        public int Ordem { get; set; }

        public List<TraducaoCms> Traducoes { get; set; }

        public int MarcaId { get; set; }
        public List<ImageCms> Images { get; set; }
        /// <summary>
        /// Nullable, so an entry can have no highlight value at all, as distinct from false.
        /// </summary>
        public bool? Destaque { get; set; }

        /// <summary>
        /// Each of these four properties checks the list again and returns null when it is null or
        /// empty; Lead is never exposed this way and must be read from Traducoes.
        /// </summary>
        public string Titulo => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Titulo : null;

        public string Titulo2 => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Titulo2 : null;

        public string Titulo3 => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Titulo3 : null;

        public string Texto => Traducoes != null && Traducoes.Count > 0 ? Traducoes.FirstOrDefault().Texto : null;

        /// <summary>
        /// Versao is short? and so can be absent.
        /// </summary>
        public short? Versao { get; set; }
    }

    public class CmsResponse
    {
        public List<Cms> Items { get; set; }
    }
}
