// Stand-in for BepInEx's logging: a named source that writes each line to the console.
namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) { SourceName = sourceName; }

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    private void Write(string level, object data) => System.Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
}
