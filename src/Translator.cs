using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace LetterDB
{
    public struct Text
    {
        [XmlAttribute]
        public string Key;
        [XmlText]
        public string Value;
    }

    public struct Language
    {
        [XmlAttribute]
        public string Name;
        [XmlElement("Text")]
        public List<Text> Texts;
    }

    /// <summary>
    /// The program's messages in each language, read from "translations.xml" in the folder the
    /// program runs in.
    /// </summary>
    public class Translator
    {
        private const string translations_path = "translations.xml";
        private List<Language> languages;

        public Translator()
        {
            StreamReader sr = new StreamReader(translations_path, Encoding.UTF8);
            XmlSerializer ser = new XmlSerializer(typeof(List<Language>));
            languages = (List<Language>)ser.Deserialize(sr);

            sr.Close();
        }

        public string[] GetLangs()
        {
            return languages.Select(l => l.Name).ToArray();
        }

        /// <summary>
        /// Throws InvalidOperationException when the language or the key is not in the file.
        /// </summary>
        public string GetValue(string lang, string key)
        {
            return languages.First(l => l.Name == lang).Texts.First(t => t.Key == key).Value;
        }
    }
}
