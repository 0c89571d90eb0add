using System;
using NLog;

namespace Search
{
public static class Logging
{
    public static readonly Logger logger = LogManager.GetLogger("SturmovikServerControl");

    public static void verbose(string path, string msg)
    {
        // For example, path "cfg" and msg "loaded" print "V cfg: loaded".
        Console.WriteLine(string.Format("V {0}: {1}", path, msg));
    }

    public static void info(string path, string msg)
    {
        Console.WriteLine(string.Format("I {0}: {1}", path, msg));
    }

    public static void error(string path, string msg)
    {
        Console.WriteLine(string.Format("E {0}: {1}", path, msg));
    }
}
}
