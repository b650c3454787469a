// Stand-in for the launcher that the updater starts again: it notes in launcher.log that it started, then exits.
using System.IO;

class Launcher
{
    static void Main()
    {
        File.AppendAllText("launcher.log", "solnoRix-Launcher started\n");
    }
}
