using System;
using System.IO;

namespace CarRadar.Services
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Whether the app ships the image "{name}.png" beside its binaries.
        /// </summary>
        public bool ImageExsist(string name)
        {
            return File.Exists(Path.Combine(AppContext.BaseDirectory, $"{name}.png"));
        }
    }
}
