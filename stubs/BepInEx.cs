// Stand-in for BepInEx, the mod loader, which can't be had here: what Plugin.cs uses of it.
using System;
using UnityEngine;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
    }
}

// Named in Plugin.cs's using directives only: one empty type that BepInEx has there.
namespace BepInEx.Configuration { public class ConfigFile { } }
namespace BepInEx.Logging { public class ManualLogSource { } }
