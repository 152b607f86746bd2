// Stand-in for the Crosstales bad-word filter (Crosstales.BadWord.MultiManager): short word lists
// of its own by source; each bad word found, whole or inside a longer word, in any case, becomes
// as many '*' as its length.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Crosstales.BadWord
{
    [Flags]
    public enum ManagerMask
    {
        BadWord = 1
    }

    public static class MultiManager
    {
        private static readonly Dictionary<string, string[]> sourceWords = new Dictionary<string, string[]>
        {
            { "english", new[] { "fuck", "shit", "bitch", "cunt", "dick", "cock", "pussy", "bastard", "asshole", "slut", "whore", "wanker", "twat", "prick" } },
            { "_global", new[] { "merde", "scheisse", "puta", "cazzo", "kurwa" } },
            { "iana", new[] { "admin", "root", "localhost", "example", "invalid" } }
        };

        public static string ReplaceAll(string text, ManagerMask mask, string[] sources)
        {
            if (string.IsNullOrEmpty(text) || (mask & ManagerMask.BadWord) == 0)
            {
                return text;
            }
            foreach (string source in sources)
            {
                if (sourceWords.TryGetValue(source, out string[] words))
                {
                    foreach (string word in words)
                    {
                        text = Regex.Replace(text, word, new string('*', word.Length), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    }
                }
            }
            return text;
        }
    }
}
