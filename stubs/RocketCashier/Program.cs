// Stand-in for the Rocket Cashier point-of-sale program, the host that RunModify restarts.
// It records that it ran, with its own file name, in RocketCashier.log beside itself, and exits.
using System;
using System.IO;
using System.Reflection;

namespace RocketCashier
{
    static class Program
    {
        static void Main()
        {
            string path = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(path), "RocketCashier.log"), Path.GetFileName(path) + Environment.NewLine);
        }
    }
}
