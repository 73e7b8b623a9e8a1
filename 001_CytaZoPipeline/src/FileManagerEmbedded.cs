/*
 * Serves read-only file loads from resources embedded in this assembly. It turns a relative path
 * into a manifest resource name and matches it, ignoring case, against the name list read once at
 * type load. RootPath and Save are not supported.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CytaZo.Pipeline
{
    public class FileManagerEmbedded : IFileManager
    {
        private static readonly Assembly Assembly = Assembly.GetExecutingAssembly();
        /// <summary>
        /// Captured once, so the lookup and the error message both use this list.
        /// </summary>
        private static readonly string[] ResourceNames = Assembly.GetManifestResourceNames();

        public string RootPath => throw new NotSupportedException();

        public string Load(string path)
        {
            var mappedName = MapPathToResourceName(path);
            // The match ignores case, and the stream is then opened with the resource's real name,
            // because GetManifestResourceStream needs exact casing.
            var resourceName = ResourceNames.FirstOrDefault(r =>
                r.Equals(mappedName, StringComparison.OrdinalIgnoreCase));

            if (resourceName == null)
            {
                throw new FileNotFoundException(
                    $"Embedded resource '{mappedName}' not found. Available resources: {string.Join(", ", ResourceNames)}");
            }

            using (var stream = Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException(
                        $"Found embedded resource '{resourceName}' but could not open the stream.");
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }


        /// <summary>
        /// Example: "Configs\\A.json" becomes "Configs/A.json", then "Configs.A.json", then
        /// "CytaZo.Pipeline.Configs.A.json". A leading slash would produce a double dot and never
        /// match.
        /// </summary>
        private static string MapPathToResourceName(string path)
        {
            // '\\' to '/'
            path = path.Replace('\\', '/');
            // '/' to '.'
            var mapped = path.Replace('/', '.');
            // e.g. CytaZo.Pipeline.Assets.StreamingAssets.Configs.Settings.json
            return "CytaZo.Pipeline." + mapped;
        }

        /// <summary>
        /// Embedded resources are read-only, so any save through this implementation throws.
        /// </summary>
        public void Save(string path, string content)
        {
            throw new NotSupportedException();
        }
    }
}
