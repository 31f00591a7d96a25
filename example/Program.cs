// Starts the game in the host: dotnet run --project example -- [options] [SCRIPT]. Commands come
// from SCRIPT or standard input, one a line, each followed by one frame.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string script = Host.Configure(args);
        var host = new Host();
        host.Start();
        TextReader input = script == null ? Console.In : new StreamReader(script);
        string line;
        while (!host.Quit && (line = input.ReadLine()) != null)
        {
            host.Run(line);
        }
        Console.WriteLine("page: " + WindowManager.instance.ActivePage);
        return 0;
    }
}
