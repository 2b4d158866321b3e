using System.IO;
using Xunit;

// the stand-ins keep static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORBEVIK.Tests;

// the plug-in is loaded once, as the loader does; each test starts on a fresh level, past the
// spread window of the test before, with the log read from that point
internal static class Level
{
    internal static readonly StringWriter Log = new StringWriter();

    static Level()
    {
        System.Console.SetOut(Log);
        Host.LoadPlugin();
    }

    internal static void Fresh(params string[] players)
    {
        Host.Frames(4f);
        Host.Level(players);
        Log.GetStringBuilder().Clear();
    }
}
