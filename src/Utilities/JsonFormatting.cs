/*
 * Rewrites every .json file directly inside a folder as indented JSON by parsing and reserializing
 * its content.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

namespace Falcon.Utilities
{
    public static class JsonFormatting
    {
        public static void FormatFilesInFolder(string path)
        {
            string[] files = Directory.GetFiles(path);
            
            foreach (string file in files)
            {
                // Only the top directory is listed, and the extension match is case-sensitive, so
                // .JSON files are skipped.
                if (!File.Exists(file) || Path.GetExtension(file) != ".json")
                {
                    continue;
                }

                object jsonObject = JsonConvert.DeserializeObject(File.ReadAllText(file));
                string jsonString = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);

                File.WriteAllText(file, jsonString);
            }
        }
    }
}
