// Stand-in for the BepInEx 5 plug-in loader: the plug-in's attribute and base class, whose logger
// is named after the plug-in.
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[System.AttributeUsage(System.AttributeTargets.Class)]
public class BepInPlugin : System.Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }

    public string Name { get; }
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        BepInPlugin info = (BepInPlugin)System.Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Logger = new ManualLogSource(info.Name);
    }

    protected ManualLogSource Logger { get; }
}
