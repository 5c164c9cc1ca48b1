// Stand-in for Unity's engine (UnityEngine): written for this project, only the members its scripts call.
// Joins the modules to the player loop's hooks when the assembly loads.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ModuleHooks
    {
#pragma warning disable CA2255 // the engine's own modules join its loop as the assembly loads
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            InputSystem.InputDevice.Install();           // earlyUpdate: input first, as Unity reads it at a frame's start
            AddressableAssets.Addressables.Install();    // earlyUpdate: loads and instantiations complete
            Physics.Install();                           // fixedUpdate: trigger messages
            Animation.Install();                         // fixedUpdate: animations advance, firing their events
        }
    }
}
