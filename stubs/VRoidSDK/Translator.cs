// Stand-in for the VRoid SDK examples: the translator's locales.
namespace VRoidSDK.Examples.Core.Localize
{
    public static class Translator
    {
        public enum Locales
        {
            JA,
            EN
        }
    }
}
