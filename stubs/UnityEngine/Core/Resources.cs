// Stand-in for Unity's engine: Resources and TextAsset (files shipped next to the main code under Resources/). Not Unity's code; only what World Builder calls.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Bytes = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                bool bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(m_Bytes, 3, m_Bytes.Length - 3) : Encoding.UTF8.GetString(m_Bytes);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };

        public static Object Load(string path)
        {
            return Load(path, typeof(TextAsset));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only text files under Resources next to the program are found here, so any type
            // TextAsset cannot be assigned to gives null, while Unity can also load textures,
            // prefabs and other assets.
            if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            string basePath = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            foreach (string ext in s_TextExtensions)
            {
                if (File.Exists(basePath + ext))
                {
                    return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }
    }
}
