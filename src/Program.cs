/*
 * Loads vocabulary zones from a cached XML file or from CSV files, then runs a console quiz over a
 * chosen zone. Main first picks the user's language. If data.xml exists, it deserializes that file
 * and replaces a zone for each file that VersionMaker.Merge returns. On first run it instead
 * parses every CSV in the data directory. Both paths then re-save the XML and the version file.
 * The static data list is shared state: LoadWordDataXML replaces it, ParseCSV feeds it, and the
 * menu and TestWords read it, while GetTranslation depends on user_lang being set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Versioner;
using LetterDB;

namespace VokablenCVS
{
    /// <summary>
    /// One vocabulary entry; each array holds accepted alternatives, and index 0 of each side is
    /// the one shown as the prompt.
    /// </summary>
    public struct Word
    {
        public string[] Lang_1;
        public string[] Lang_2;
        public int false_translation_count;
        public int right_translation_count;
    }

    /// <summary>
    /// A named word list built from one CSV file; Name is the file name without extension and is
    /// the key the menu and updates match on.
    /// </summary>
    public struct Zone
    {
        public string Name;
        public List<Word> Words;

        public Zone(string name, List<Word> words)
        {
            Name = name;
            Words = words;
        }
    }

    /// <summary>
    /// Tally of one quiz run; TestWords adds each asked word to exactly one of Right or False, so
    /// the two sum to Count.
    /// </summary>
    public struct Result
    {
        public int Right;
        public int False;
        public int Count;
    }
    
    class Program
    {
        private static string user_lang = null;
        private static Translator translator = new Translator();
        private static List<Zone> data = new List<Zone>();
        /// <summary>
        /// Initializing from new_data_path here works whatever the field order, because a const is
        /// substituted at compile time rather than set at run time.
        /// </summary>
        private static VersionMaker version_data = new VersionMaker(new_data_path);

        private const string data_path = "data.xml";
        private const string new_data_path = "data";

        static void Main(string[] args)
        {
            // Set User_Lang
            user_lang = GetLang(translator.GetLangs());
            // Load data
            Console.WriteLine(GetTranslation("Start.Load"));
            if (File.Exists(data_path))
            {
                // Loading must come before the merge loop, since LoadWordDataXML replaces the
                // whole list and would otherwise discard the updated zones.
                LoadWordDataXML();
                var versioned_updates = version_data.Merge("version.xml");

                foreach (var updated_file in versioned_updates)
                {
                    var name = Path.GetFileNameWithoutExtension(updated_file.Path);
                    // Removing by name first keeps one zone per file name, while an update for a
                    // new file just adds a zone; for data/verbs.csv the zone name is verbs.
                    data.RemoveAll(z => z.Name == name);
                    data.Add(new Zone(name, ParseCSV(updated_file.Path)));
                }

                SaveWordDataXML();
                version_data.WriteVersionXML("version.xml");
            }
            else
            {
                // On first run every CSV in the data folder becomes a zone, and saving both files
                // means the next start takes the XML branch.
                foreach (var file in Directory.EnumerateFiles(new_data_path, "*.csv"))
                {
                    data.Add(new Zone(Path.GetFileNameWithoutExtension(file), ParseCSV(file)));
                }
                SaveWordDataXML();
                version_data.WriteVersionXML("version.xml");
            }

            Console.WriteLine(GetTranslation("Start.Complete"));

            var select = "";
            while((select = WriteMainMenue()) != "quit" /*wait for quit-selection*/)
            {
                // select is always a zone name taken from the menu's own list, because the loop
                // condition has already excluded "quit".
                var result = TestWords(data.Find(z => z.Name == select).Words);
                // Right and Count are passed as format arguments 0 and 1 of the translated
                // template.
                Console.WriteLine(GetTranslation("Test.Result"), result.Right, result.Count);
            }

            Pause(GetTranslation("Exit"));
            Environment.Exit(Environment.ExitCode);
        }

        static string GetTranslation(string key)
        {
            return translator.GetValue(user_lang, key);
        }
       
        static string GetLang(string[] langs)
        {
            // The choice is asked once and stored in the lang file, and later starts read it back
            // instead of prompting.
            if (!File.Exists("lang"))
            {
                var select_list = new Dictionary<int, string>();
                // Choices are numbered from 1, so with three languages the valid inputs are 1, 2
                // and 3.
                int count = 1;

                Console.WriteLine("Select your language: ");
                foreach(var lang in langs)
                {
                    Console.WriteLine("{0}-{1}", count, lang);
                    select_list.Add(count, lang);
                    count++;
                }

                Console.Write(">> ");
                int select;
                // The inner loop rejects text that is not an integer and the outer loop rejects
                // numbers that are not listed; together they re-prompt until a listed number is
                // read.
                do
                {
                    while (!int.TryParse(Console.ReadLine(), out select))
                    {
                        Console.WriteLine("Incorrect Input!");
                        Console.Write(">> ");
                    }
                    if (!select_list.ContainsKey(select))
                    {
                        Console.WriteLine("Could not find your selection!");
                        Console.Write(">> ");
                    }
                }
                while (!select_list.ContainsKey(select));

                string select_lang = select_list[select];
                // GetLangFromFile skips the leading # line, so the language name on the second
                // line is what gets read back.
                File.WriteAllText("lang", "#Your selected Language\n" + select_lang);

                return select_lang;
            }
            else
            {
                return GetLangFromFile("lang");
            }
        }

        static string GetLangFromFile(string path)
        {
            var sr = new StreamReader(path);

            do
            {
                string line = sr.ReadLine();
                // The first line not starting with # is taken as the language, with no trimming.
                if (!line.StartsWith("#"))
                {
                    sr.Close();
                    return line;
                }
            }
            while (!sr.EndOfStream);

            // Reached only when every line in the file starts with #.
            throw new FileLoadException("Could not find a valid Language");
        }

        static string WriteMainMenue()
        {
            // Zones get the numbers 1..n in list order and the exit option takes n+1, so with 3
            // zones, entering 4 quits.
            int exit_counter = 1;
            var select_list = new Dictionary<int, string>();

            foreach (var zone in data)
            {
                Console.WriteLine("{0}-{1}", exit_counter, zone.Name);
                select_list.Add(exit_counter, zone.Name);
                exit_counter++;
            }
            Console.WriteLine("{0}-{1}", exit_counter, translator.GetValue(user_lang, "Menue.Exit") );

            Console.Write(">> ");
            var result = Console.ReadLine();
            int select;
            while(!int.TryParse(result, out select))
            {
                Console.WriteLine("Incorrect Input");
                Console.Write(">> ");
                result = Console.ReadLine();
            }

            // Loops until the number is a zone key or the exit number, re-running the integer
            // check on each new line.
            while(!select_list.ContainsKey(select) && select != exit_counter)
            {
                Console.WriteLine("Could not find your selection '" + select + "'");
                Console.Write(">> ");
                
                result = Console.ReadLine();
                while (!int.TryParse(result, out select))
                {
                    Console.WriteLine("Incorrect Input");
                    Console.Write(">> ");
                    result = Console.ReadLine();
                }
            }

            // The exit number returns "quit" whenever it is entered.
            if (select == exit_counter)
            {
                return "quit";
            }

            return select_list[select];
        }

        public static void Pause(string message) 
        {
            Console.WriteLine(message);
            Console.ReadKey();
        }

        static List<Word> ParseCSV(string file)
        {
            List<Word> result = new List<Word>();
            // Each line becomes one Word, and a line without a semicolon makes ParseEntry throw,
            // which aborts the whole file.
            var sr = new StreamReader(file);

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                result.Add(ParseEntry(line));
            }
            sr.Close();
            return result;
        }

        static Word ParseEntry(string line)
        {
            // Only the first two semicolon fields are used, and commas inside a field separate
            // accepted alternatives; for example, Haus,Gebaeude;house gives Lang_1 {Haus,
            // Gebaeude} and Lang_2 {house}.
            if (line.Contains(';'))
            {
                var split_line = line.Split(';');
                Word result = new Word();

                if (split_line[0].Contains(','))
                {
                    result.Lang_1 = split_line[0].Split(',');
                }
                else
                {
                    result.Lang_1 = new string[]{ split_line[0] };
                }

                if (split_line[1].Contains(','))
                {
                    result.Lang_2 = split_line[1].Split(',');
                }
                else
                {
                    result.Lang_2 = new string[] { split_line[1] };
                }

                return result;
            }

            throw new FormatException("The Line '" + line + "' is not in CSV-Format!");
        }

        /// <summary>
        /// Only the first wordCount entries of the list are asked, in list order, and Count is
        /// wordCount. With 10 words, wordCount falls in 1..10, and the result prints as Right out
        /// of wordCount.
        /// </summary>
        static Result TestWords(List<Word> words)
        {
            Random r = new Random(DateTime.Now.Second);
            Result result = new Result();

            // The upper bound is exclusive, so at least one word (none from an empty zone) and at
            // most words.Count words are asked.
            int wordCount = r.Next(Math.Min(1, words.Count), words.Count+1);
            result.Count = wordCount;

            for(int i = 0; i < wordCount; i++)
            {
                var currentword = words[i];

                // The direction is drawn per word: 1 shows the first Lang_1 entry and accepts any
                // Lang_2 entry, while 0 does the reverse.
                if(r.Next(0,2) == 1)
                {
                    // translate into lang2
                    Console.Write(currentword.Lang_1[0] + " = ");
                    var user_input = Console.ReadLine();

                    // Enumerable.Contains uses default string equality, so the answer must match
                    // an alternative exactly, including case and spaces.
                    if (currentword.Lang_2.Contains(user_input))
                    {
                        // user was right
                        result.Right += 1;
                    }
                    else
                    {
                        result.False += 1;
                    }
                }
                else
                {
                    // translate into lang1
                    Console.Write(currentword.Lang_2[0] + " = ");
                    var user_input = Console.ReadLine();

                    if (currentword.Lang_1.Contains(user_input))
                    {
                        // user was right
                        result.Right += 1;
                    }
                    else
                    {
                        result.False += 1;
                    }
                }
            }

            return result;
        }

        static void SaveWordDataXML()
        {
            // Passing false overwrites the file rather than appending to it.
            StreamWriter sw = new StreamWriter(data_path, false, Encoding.UTF8);
            // XmlSerializer writes the public fields of Zone and Word, so those fields define the
            // file layout that LoadWordDataXML reads back.
            XmlSerializer ser = new XmlSerializer(typeof(List<Zone>));
            ser.Serialize(sw, data);

            sw.Flush();
            sw.Close();
        }

        static void LoadWordDataXML()
        {
            StreamReader sr = new StreamReader(data_path, Encoding.UTF8);
            XmlSerializer ser = new XmlSerializer(typeof(List<Zone>));
            // Replaces the shared list wholesale instead of merging into it.
            data = (List<Zone>)ser.Deserialize(sr);

            sr.Close();
        }
    }
}
