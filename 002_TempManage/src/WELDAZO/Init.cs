/*
 * Mod entry point: loads configuration first, then applies all Harmony patches in this assembly
 * under an id taken from this type's name.
 */
using HarmonyLib;
using System.Reflection;

namespace WELDAZO
{
    public class Init : IModApi
    {
        public void InitMod(Mod _modInstance)
        {
            ConfigFunction.Load();
           new Harmony(this.GetType().ToString()).PatchAll(Assembly.GetExecutingAssembly());
        }
    }
}
