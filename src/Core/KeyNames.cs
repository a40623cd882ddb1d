/*
 * Turns a key's name into the word the tooltip hint shows for it. Either side of a modifier shows
 * one word, and no key shows no word.
 */
namespace InfoPack.Core;

public static class KeyNames
{
    public static string Display(string key) => key switch
    {
        "LeftShift" or "RightShift" => "Shift",
        "LeftControl" or "RightControl" => "Ctrl",
        "LeftAlt" or "RightAlt" => "Alt",
        // The page shows no hint for an empty word.
        "None" => "",
        _ => key
    };
}
