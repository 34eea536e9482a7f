/*
 * Holds a root directory and its file names; the list reference is kept as given, so the caller's
 * later changes show through.
 */
using System.Collections.Generic;

namespace UI.Core.Communication.Models.FileManagement
{
    public sealed class FileDumpStructure
    {
        public FileDumpStructure(string rootDirectory, List<string> fileNames)
        {
            RootDirectory = rootDirectory;
            FileNames = fileNames;
        }

        public string RootDirectory { get; }

        public List<string> FileNames { get; }
    }
}
