using iTextSharp.text.pdf;
using System.IO;
using System.util;
using System.Xml.Linq;

namespace GestClient
{
    /// <summary>
    ///     Adjunta al PDF los documentos de una carpeta y de sus subcarpetas, y guarda su estructura
    ///     en los metadatos.
    /// </summary>
    public class StructureSecurity
    {
        /// <summary>
        /// Metadatos del documento base más la entrada "Estructura" con el XML de las rutas.
        /// </summary>
        public INullValueDictionary<string, string> infoXM;

        private PdfFileSpecification fp;

        private PdfStamper stamper;

        public void setfp(PdfFileSpecification fp)
        {
            this.fp = fp;
        }

        public void setstamper(PdfStamper stamper)
        {
            this.stamper = stamper;
        }

        public void setreaderXMP(INullValueDictionary<string, string> readerXMP)
        {
            infoXM = readerXMP;
        }

        public void WalkDirectoryTreePath(DirectoryInfo root)
        {
            // Each name is the path relative to root, so files of one name in different
            // subfolders stay apart.
            var inicio = root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1;
            var estructura = new XElement("estructura", new XAttribute("carpeta", root.FullName));
            foreach (var dir in root.GetDirectories("*", SearchOption.AllDirectories))
                estructura.Add(new XElement("carpeta", dir.FullName.Substring(inicio)));
            foreach (var file in root.GetFiles("*", SearchOption.AllDirectories))
            {
                var nombre = file.FullName.Substring(inicio);
                fp = PdfFileSpecification.FileEmbedded(stamper.Writer, file.FullName, nombre, null);
                stamper.AddFileAttachment(nombre, fp);
                estructura.Add(new XElement("archivo", nombre));
            }
            infoXM["Estructura"] = estructura.ToString();
        }
    }
}
