/*
 * Stand-in for the host's plug-in SDK (see IAppContextProvider.cs): a rendered file the host hands
 * an output, and the formats it can be in, each with its file extensions.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TechSmith.ExtensibilityFramework.Plugins.Output
{
    public enum FileFormat
    {
        Zip,
        Webcreator,
        AVI,
        MP4,
        MP3,
        Flv,
        M4V,
        M4A,
        Wav,
        GIF,
        AnimatedPng,
        PNG,
        JPG,
        TIF,
        BMP,
        SMI,
        WebVTT,
        Scorm12,
        Scorm2004
    }

    public static class FileFormatExtensions
    {
        public static IEnumerable<string> GetExtensions(this FileFormat format)
        {
            return _extensions[format];
        }

        /// <summary>
        /// The format whose extensions hold the file's extension, as a host picks it for a file.
        /// </summary>
        public static FileFormat ForFile(string filePath)
        {
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            return _extensions.First(pair => pair.Value.Contains(ext)).Key;
        }

        private static readonly Dictionary<FileFormat, string[]> _extensions = new Dictionary<FileFormat, string[]>
        {
            { FileFormat.Zip, new[] { ".zip" } },
            { FileFormat.Webcreator, new[] { ".html" } },
            { FileFormat.AVI, new[] { ".avi" } },
            { FileFormat.MP4, new[] { ".mp4" } },
            { FileFormat.MP3, new[] { ".mp3" } },
            { FileFormat.Flv, new[] { ".flv" } },
            { FileFormat.M4V, new[] { ".m4v" } },
            { FileFormat.M4A, new[] { ".m4a" } },
            { FileFormat.Wav, new[] { ".wav" } },
            { FileFormat.GIF, new[] { ".gif" } },
            { FileFormat.AnimatedPng, new[] { ".apng" } },
            { FileFormat.PNG, new[] { ".png" } },
            { FileFormat.JPG, new[] { ".jpg", ".jpeg" } },
            { FileFormat.TIF, new[] { ".tif", ".tiff" } },
            { FileFormat.BMP, new[] { ".bmp" } },
            { FileFormat.SMI, new[] { ".smi" } },
            { FileFormat.WebVTT, new[] { ".vtt" } },
            { FileFormat.Scorm12, new[] { ".scorm12.zip" } },
            { FileFormat.Scorm2004, new[] { ".scorm2004.zip" } }
        };
    }

    public class FileMetadata
    {
        public FileMetadata(string filePath, FileFormat format)
        {
            FilePath = filePath;
            Format = format;
            FileSize = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
        }

        public string FilePath { get; }

        public long FileSize { get; set; }

        public FileFormat Format { get; }
    }
}
