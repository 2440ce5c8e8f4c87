// Stand-in for the Selredex client program, which can't run here: it appends the arguments it was
// started with to SelredexClient.log beside itself and exits.
using System;
using System.IO;

namespace SelredexClient
{
    static class Program
    {
        static void Main(string[] args)
        {
            // TeltaLia starts it as "<folder>\SelredexClient.exe"
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            File.AppendAllText(Path.Combine(folder, "SelredexClient.log"),
                string.Join(" ", args) + Environment.NewLine);
        }
    }
}
