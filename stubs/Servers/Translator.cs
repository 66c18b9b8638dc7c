// Stand-in for the translator (api.microsofttranslator.com TranslateArray), as the app's
// Helpers/Translator calls it. No translation package is served here, so it does not translate:
// it marks each text it was sent with the target language, e.g. "[pt] " + text.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace RennoTo.Servers
{
    static class Translator
    {
        public static (int, string) Answer(string path, string texts, string to)
        {
            if (path != "/V2/Ajax.svc/TranslateArray")
            {
                return (404, "");
            }
            List<string> list;
            try
            {
                list = JsonSerializer.Deserialize<List<string>>(texts);
            }
            catch (JsonException)
            {
                return (400, "ArgumentException: texts is not a valid JSON array of strings");
            }
            return (200, Store.Write(list.Select(t => new
            {
                From = "",
                OriginalTextSentenceLengths = new[] { t.Length },
                TranslatedText = "[" + to + "] " + t,
                TranslatedTextSentenceLengths = new[] { t.Length + to.Length + 3 }
            })));
        }
    }
}
