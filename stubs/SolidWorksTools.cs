// Stand-in for SolidWorksTools, which can't be had here: the add-in attribute that registration
// reads, and BitmapHandler, which writes an add-in's embedded icons to files for SolidWorks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SolidWorksTools
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SwAddinAttribute : Attribute
    {
        public string Description { get; set; }
        public string Title { get; set; }
        public bool LoadAtStartup { get; set; }
    }
}

namespace SolidWorksTools.File
{
    public class BitmapHandler : IDisposable
    {
        private readonly List<string> files = new List<string>();

        /// <summary>
        /// Writes the named embedded resource of the assembly to a new temporary file and returns
        /// its path.
        /// </summary>
        public string CreateFileFromResourceBitmap(string resourceName, Assembly assembly)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Path.GetExtension(resourceName));
            using (Stream resource = assembly.GetManifestResourceStream(resourceName))
            using (FileStream file = System.IO.File.Create(path))
            {
                resource.CopyTo(file);
            }
            files.Add(path);
            return path;
        }

        /// <summary>Removes the files this handler wrote.</summary>
        public void Dispose()
        {
            foreach (string path in files)
                System.IO.File.Delete(path);
            files.Clear();
        }
    }
}
