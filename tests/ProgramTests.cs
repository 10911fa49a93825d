/*
 * Runs the built console program end to end, feeding it keyboard input and checking what it prints
 * and the files it leaves (lang, data.xml, version.xml). NewFolder prepares a temporary folder,
 * Run starts the program there under a terminal and waits for it to end, and LoadData reads the
 * saved zones back. Tests that call Run twice on one folder depend on the files the first run left
 * behind. The last two tests call VersionMaker and Translator directly instead of running the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LetterDB;
using Versioner;
using Xunit;

namespace VokablenCVS.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// A folder to run the program in: the build's translations.xml and a data folder with the
        /// given CSV files.
        /// </summary>
        static string NewFolder(params string[] name_and_text)
        {
            var folder = Directory.CreateTempSubdirectory("vokabeln").FullName;
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "translations.xml"), Path.Combine(folder, "translations.xml"));
            // Arguments come in name and text pairs, so ("a.csv", "a;a\n") writes data/a.csv with
            // that text; an odd count makes name_and_text[i + 1] go out of range.
            for (int i = 0; i < name_and_text.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(folder, "data", name_and_text[i]), name_and_text[i + 1]);
            }
            return folder;
        }

        /// <summary>
        /// Runs the built program under a terminal, since Main ends in Console.ReadKey, and returns
        /// what it printed. The input must end the program.
        /// </summary>
        static string Run(string folder, string input)
        {
            var program = Path.Combine(AppContext.BaseDirectory, "VokablenCVS.dll");
            // script -qec runs the command under a pseudo-terminal and sends its transcript to
            // /dev/null; the single quotes keep a path with spaces as one shell word.
            var start = new ProcessStartInfo("script", new[] { "-qec", "dotnet '" + program + "'", "/dev/null" })
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(start);
            // Reading starts before any input is written, so a full output pipe cannot stall the
            // program while the test is still writing.
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardInput.Write(input);
            // Closing input tells the program there are no more keys to read.
            process.StandardInput.Close();

            // After 30 seconds the whole process tree is killed, so both script and the dotnet
            // child end before the test fails.
            if (!process.WaitForExit(30000))
            {
                process.Kill(true);
                Assert.Fail("The program did not end on the input " + input);
            }
            return output.Result;
        }

        static List<Zone> LoadData(string folder)
        {
            using var sr = new StreamReader(Path.Combine(folder, "data.xml"));
            return (List<Zone>)new XmlSerializer(typeof(List<Zone>)).Deserialize(sr);
        }

        [Fact]
        public void LanguageIsAskedUntilValidThenKept()
        {
            var folder = NewFolder("Tiere.csv", "Hund;dog\n");

            // x is not a number, 7 is no listed language, 2 picks Deutsch, the next 2 is Beenden
            // because one zone takes 1, and the empty line answers the final key press.
            var output = Run(folder, "x\n7\n2\n2\n\n");
            Assert.Contains("Incorrect Input!", output);
            Assert.Contains("Could not find your selection!", output);
            Assert.Contains("2-Beenden", output);
            Assert.Contains("Auf Wiedersehen!", output);
            Assert.Equal("Deutsch", File.ReadAllLines(Path.Combine(folder, "lang")).Last());

            // The saved language is used, so the first input already goes to the menu.
            output = Run(folder, "2\n\n");
            Assert.DoesNotContain("Select your language", output);
            Assert.Contains("Die Vokabeln sind geladen.", output);
        }

        [Fact]
        public void FirstStartMakesAZonePerFile()
        {
            var folder = NewFolder("Tiere.csv", "Hund;dog\nKatze;cat\n", "Farben.csv", "rot;red\n");

            // 1 picks English, 3 is Exit after two zones, and the empty line ends the program.
            Run(folder, "1\n3\n\n");
            var data = LoadData(folder);
            // Zones are sorted here because the order in which files are listed is not fixed.
            Assert.Equal(new[] { "Farben", "Tiere" }, data.Select(z => z.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Katze" }, data.Find(z => z.Name == "Tiere").Words[1].Lang_1);
            var versions = File.ReadAllText(Path.Combine(folder, "version.xml"));
            // Stored paths keep the data folder prefix with forward slashes, as the files are
            // listed on this platform.
            Assert.Contains("data/Tiere.csv", versions);
            Assert.Contains("data/Farben.csv", versions);
        }

        [Fact]
        public void LaterStartReloadsChangedAndNewFiles()
        {
            var folder = NewFolder("Tiere.csv", "Hund;dog\n", "Farben.csv", "rot;red\n");
            Run(folder, "1\n3\n\n");
            File.AppendAllText(Path.Combine(folder, "data", "Farben.csv"), "blau;blue\n");
            File.WriteAllText(Path.Combine(folder, "data", "Zahlen.csv"), "eins;one\n");

            // With no language prompt and three zones, 4 is Exit.
            var output = Run(folder, "4\n\n");
            Assert.Contains("1-Tiere", output);
            Assert.Contains("4-Exit", output);
            var data = LoadData(folder);
            // The unchanged Tiere zone stays first, while the changed Farben and new Zahlen zones
            // are loaded again from their files.
            Assert.Equal("Tiere", data[0].Name);
            Assert.Equal(2, data.Find(z => z.Name == "Farben").Words.Count);
            Assert.Contains(data, z => z.Name == "Zahlen");
            Assert.Contains("data/Zahlen.csv", File.ReadAllText(Path.Combine(folder, "version.xml")));
        }

        [Fact]
        public void MenuAsksAgainUntilAZoneOrExit()
        {
            var folder = NewFolder("Tiere.csv", "Hund;dog\n");

            // 9 is out of range, x is not a number, and 2 must be taken as Exit rather than
            // reported as a missing selection.
            var output = Run(folder, "1\n9\nx\n2\n\n");
            Assert.Contains("Could not find your selection '9'", output);
            Assert.Contains("Incorrect Input", output);
            Assert.DoesNotContain("Could not find your selection '2'", output);
            Assert.Contains("Goodbye!", output);
        }

        [Fact]
        public void ZoneTestScoresOutOfTheWordsAsked()
        {
            // Every word takes "yes" in both directions: as the first variant of one side and the
            // second of the other. With 30 words, a test seldom asks all of them.
            var folder = NewFolder("Ja.csv", string.Concat(Enumerable.Repeat("ja,yes;yes,ja\n", 30)));

            // The 30 answers are more than a test can ask, so every question gets yes.
            var output = Run(folder, "1\n1\n" + string.Concat(Enumerable.Repeat("yes\n", 30)) + "2\n\n");
            var score = Regex.Match(output, @"(\d+) of (\d+) right");
            Assert.True(score.Success, output);
            // Each question prints as "word = ", so 12 prompts must give "12 of 12 right", because
            // yes is correct in either direction.
            var asked = Regex.Matches(output, @"(ja|yes) = ").Count;
            Assert.Equal(asked.ToString(), score.Groups[1].Value);
            Assert.Equal(asked.ToString(), score.Groups[2].Value);
        }

        [Fact]
        public void MergeReturnsOnlyChangedAndNewFiles()
        {
            var data = Path.Combine(NewFolder("a.csv", "a;a\n", "b.csv", "b;b\n"), "data");
            var version_path = Path.Combine(data, "..", "version.xml");
            var version_maker = new VersionMaker(data);

            version_maker.WriteVersionXML(version_path);
            Assert.Empty(version_maker.Merge(version_path));

            // Merge compares Path and Hash together, so the changed a.csv and the new c.csv are
            // returned while b.csv is not.
            File.WriteAllText(Path.Combine(data, "a.csv"), "a;A\n");
            File.WriteAllText(Path.Combine(data, "c.csv"), "c;c\n");
            var changed = version_maker.Merge(version_path).Select(v => Path.GetFileName(v.Path));
            Assert.Equal(new[] { "a.csv", "c.csv" }, changed.OrderBy(n => n));
        }

        [Fact]
        public void EveryMessageIsInEveryLanguage()
        {
            // Translator reads translations.xml from the current working directory, not from a
            // NewFolder folder.
            var translator = new Translator();

            // The file's language order is why input 2 picks Deutsch in the program tests.
            Assert.Equal(new[] { "English", "Deutsch" }, translator.GetLangs());
            foreach (var lang in translator.GetLangs())
            {
                foreach (var key in new[] { "Start.Load", "Start.Complete", "Menue.Exit", "Exit" })
                {
                    Assert.False(string.IsNullOrWhiteSpace(translator.GetValue(lang, key)), lang + " " + key);
                }
                Assert.Contains("{0}", translator.GetValue(lang, "Test.Result"));
                Assert.Contains("{1}", translator.GetValue(lang, "Test.Result"));
            }
        }
    }
}
