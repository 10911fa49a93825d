using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Versioner
{
    public struct FileVersion
    {
        public string Path;
        public string Hash;
    }

    /// <summary>
    /// Tells which CSV files of a folder changed since their versions were written. A file's
    /// version is the SHA-256 hash of its content.
    /// </summary>
    public class VersionMaker
    {
        private string folder;

        public VersionMaker(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Returns each file whose version differs from the one written to path, or that has none
        /// there.
        /// </summary>
        public List<FileVersion> Merge(string path)
        {
            StreamReader sr = new StreamReader(path, Encoding.UTF8);
            XmlSerializer ser = new XmlSerializer(typeof(List<FileVersion>));
            var old_versions = (List<FileVersion>)ser.Deserialize(sr);
            sr.Close();

            return GetVersions().Where(v => !old_versions.Contains(v)).ToList();
        }

        public void WriteVersionXML(string path)
        {
            StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8);
            XmlSerializer ser = new XmlSerializer(typeof(List<FileVersion>));
            ser.Serialize(sw, GetVersions());

            sw.Flush();
            sw.Close();
        }

        private List<FileVersion> GetVersions()
        {
            var result = new List<FileVersion>();

            foreach (var file in Directory.EnumerateFiles(folder, "*.csv"))
            {
                var hash = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(file)));
                result.Add(new FileVersion { Path = file, Hash = hash });
            }
            return result;
        }
    }
}
