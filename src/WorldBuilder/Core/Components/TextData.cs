using System.Collections.Generic;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// The texts of a text asset by key: each line "key;text" (or "key,text" or "key&lt;tab&gt;text").
    /// A text without such lines is one entry under the key "Text".
    /// </summary>
    public class TextData
    {
        private readonly Dictionary<string, string> m_TextLibrary = new Dictionary<string, string>();

        public Dictionary<string, string> TextLibrary => m_TextLibrary;

        public void AssignValue(string text)
        {
            m_TextLibrary.Clear();
            foreach (var line in text.Split('\n'))
            {
                // The first ';', ',' or tab splits the line, so the text may contain commas.
                // Example: "title;Hi, all" gives key "title" and text "Hi, all".
                int separator = line.IndexOfAny(new[] { ';', ',', '\t' });
                // Lines with nothing before the separator are skipped, and a repeated key keeps
                // its last text. Trim also removes a trailing '\r'.
                if (separator > 0)
                    m_TextLibrary[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
            }
            if (m_TextLibrary.Count == 0)
                m_TextLibrary["Text"] = text;
        }

        public string GetText(string key)
        {
            return m_TextLibrary.TryGetValue(key, out var text) ? text : "";
        }
    }
}
