/*
 * Keeps one preferences object as XML in a file: read when the manager is made (a new T when the
 * file is missing), written on request, and reset to a new T.
 */
using System.IO;
using System.Xml.Serialization;

namespace OutputUtils
{
    public class PreferencesManager<T> where T : new()
    {
        public PreferencesManager(string path)
        {
            _path = path;
            Preferences = File.Exists(path) ? Read() : new T();
        }

        public T Preferences { get; private set; }

        /// <summary>
        /// Returns false when the file can't be written.
        /// </summary>
        public bool Write()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                using (var stream = File.Create(_path))
                    _serializer.Serialize(stream, Preferences);
                return true;
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void ResetPreferences()
        {
            Preferences = new T();
            Write();
        }

        private T Read()
        {
            using (var stream = File.OpenRead(_path))
                return (T)_serializer.Deserialize(stream);
        }

        private readonly string _path;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));
    }
}
