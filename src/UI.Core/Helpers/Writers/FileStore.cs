/*
 * Writes configuration data to disk through one shared instance. Save creates the target's
 * directory first, so nested paths need no setup, and it replaces any existing file.
 * SemiColonSeparated joins five header fields and one id:value pair per configuration item with
 * semicolons into a single UTF-8 text. It refuses an existing file unless overwrite is set, and it
 * turns IO and access errors into a failed Result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Configurator.Shared.Functional;
using FMB.Portation;

namespace UI.Core.Helpers.Writers
{
    /// <summary>
    /// Writes what the library saves to local files.
    /// </summary>
    public sealed class FileStore
    {
        public static FileStore Instance { get; } = new FileStore();

        public void Save(string path, byte[] bytes)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(path, bytes);
        }

        public Result SemiColonSeparated(ConfigurationPortation portation, string filePath, bool overwrite)
        {
            if (!overwrite && File.Exists(filePath))
            {
                return Result.Fail("File already exists");
            }

            var fields = new List<string>
            {
                "Title:" + portation.Title,
                "Version:" + portation.Version,
                "HwVersion:" + portation.HwVersion,
                "FmType:" + portation.FmType,
                "SpecId:" + portation.SpecId
            };
            // Item ids are written with the invariant culture; for example, an item with id 102
            // and value 5 becomes "102:5".
            fields.AddRange(portation.ConfigurationPortationItems.Select(x => x.Id.ToString(CultureInfo.InvariantCulture) + ":" + x.Value));
            // Only IO and access errors become failures; other exceptions from Save, such as for
            // an invalid path, still propagate.
            try
            {
                Save(filePath, Encoding.UTF8.GetBytes(string.Join(";", fields)));
                return Result.Ok();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return Result.Fail(e.Message);
            }
        }
    }
}
