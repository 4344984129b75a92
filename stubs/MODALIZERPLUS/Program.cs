// Stand-in for MODALIZERPLUS.exe, the main application (a host program that is not part of this
// project). The uninstaller starts it with -u; this stand-in only reports that its uninstall
// routine ran and exits with 0, which lets the removal go on.
using System;

namespace MODALIZERPLUS
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (Array.IndexOf(args, "-u") >= 0)
                Console.WriteLine("MODALIZERPLUS: uninstall routine ran");
            return 0;
        }
    }
}
