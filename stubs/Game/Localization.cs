// Stand-in for the game's Localization: the language chosen in the game, read from <game>/language (English when absent).
using System.IO;

public class Localization
{
    static Localization _instance;

    public static Localization instance => _instance ??= new Localization();

    public string GetSelectedLanguage()
    {
        string path = StartScene.GamePath("language");
        string language = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        return language.Length > 0 ? language : "English";
    }
}
