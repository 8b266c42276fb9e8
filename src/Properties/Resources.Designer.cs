using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;

namespace GestClient.Properties
{
    /// <summary>
    ///     Clase de recursos fuertemente tipados para buscar las imágenes del programa.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    [CompilerGenerated]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("GestClient.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap AuditoresRecurso_2 => (Bitmap)ResourceManager.GetObject("AuditoresRecurso_2");

        internal static Bitmap AuditoresRecurso_3 => (Bitmap)ResourceManager.GetObject("AuditoresRecurso_3");

        internal static Bitmap AuditoresRecurso_31 => (Bitmap)ResourceManager.GetObject("AuditoresRecurso_31");

        internal static Bitmap AuditoresRecurso_32 => (Bitmap)ResourceManager.GetObject("AuditoresRecurso_32");

        internal static Bitmap Diapositiva32 => (Bitmap)ResourceManager.GetObject("Diapositiva32");

        internal static byte[] fondo => (byte[])ResourceManager.GetObject("fondo");

        internal static Bitmap logo_1558454070 => (Bitmap)ResourceManager.GetObject("logo_1558454070");
    }
}
