// Starts the game: `dotnet run --project host [commands-file]`; commands come one a line from
// the file or from standard input.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        GameHost host = new GameHost(Console.Out);
        using (TextReader commands = args.Length > 0 ? new StreamReader(args[0]) : Console.In)
            host.Run(commands);
        return 0;
    }
}
