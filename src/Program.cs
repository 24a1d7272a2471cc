using System;
using System.Windows.Forms;

namespace SurfaceScanner
{
    static class Program
    {
        /// <summary>
        /// SurfaceScanner.exe PROJECT.xml [INDEXES]: computes the project's height map from the
        /// photos at INDEXES (the first three when left out) and shows it in 3D.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Scanner scanner = Scanner.Load(args[0]);
            scanner.Create();
            scanner.MakeNormal(args.Length > 1 ? string.Join(" ", args, 1, args.Length - 1) : "0 1 2");
            scanner.MakeHeight();

            float[] matrix;
            int width, height;
            float scale;
            scanner.GetHeightData(out matrix, out width, out height, out scale);
            Application.Run(new GLForm(matrix, width, height, scale));
        }
    }
}
