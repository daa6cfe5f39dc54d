// Sustituto de Syroot.Windows.IO.KnownFolders (paquete no servido): solo KnownFolders.Downloads.Path,
// la carpeta Descargas (Downloads) dentro de la carpeta personal del usuario.
using System;
using System.IO;

namespace Syroot.Windows.IO
{
    public class KnownFolder
    {
        private readonly string nombre;

        internal KnownFolder(string nombre)
        {
            this.nombre = nombre;
        }

        public string Path
        {
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), nombre); }
        }
    }

    public static class KnownFolders
    {
        public static KnownFolder Downloads { get; } = new KnownFolder("Downloads");
    }
}
