/*
 * Holds one message in English and Chinese and returns either one.
 */
namespace InfoPack.Core
{
    // A message in English and Chinese, picked by the mod's language.
    public readonly record struct Phrase(string En, string Zh)
    {
        public string Pick(bool isChinese) => isChinese ? Zh : En;
    }
}
