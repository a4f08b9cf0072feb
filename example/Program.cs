using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Rentador.Vpms.Example
{
    /// <summary>
    /// Does the host's part: opens an engine session on each model file given ("-" skips that
    /// product), sets the name=value inputs in each session, asks for the offer PDF and closes the
    /// sessions.
    /// </summary>
    internal static class Program
    {
        [DllImport("VpmsDl32.dll")]
        private static extern int loadsession(string modelFileName);

        [DllImport("VpmsDl32.dll")]
        private static extern int setvar(int handle, string name, string value);

        [DllImport("VpmsDl32.dll")]
        private static extern int closesession(int handle);

        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Rentador.Vpms.Example.exe <casco model>|- <kgfb model>|- <output.pdf> [name=value ...]");
                return 2;
            }

            int cascoHandle = Open(args[0], args);
            int kgfbHandle = Open(args[1], args);
            // CreateOfferPdf works in the assembly's folder, so the output path is made absolute.
            int result = new CarInsPdfGenerator().CreateOfferPdf(cascoHandle, kgfbHandle, Path.GetFullPath(args[2]));
            Console.WriteLine(result);
            closesession(cascoHandle);
            closesession(kgfbHandle);
            return result == 1 ? 0 : 1;
        }

        private static int Open(string modelFileName, string[] args)
        {
            if (modelFileName == "-")
            {
                return -1;
            }

            int handle = loadsession(modelFileName);
            if (handle == 0)
            {
                throw new FileNotFoundException("The model can't be loaded.", modelFileName);
            }

            for (int i = 3; i < args.Length; i++)
            {
                int equals = args[i].IndexOf('=');
                setvar(handle, args[i].Substring(0, equals), args[i].Substring(equals + 1));
            }

            return handle;
        }
    }
}
