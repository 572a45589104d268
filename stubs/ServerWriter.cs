// Stand-in for the cloud-synced settings server: keeps each item as <root>/<path>/<name>.xml on this machine.
using System.IO;
using System.Xml.Serialization;

namespace Common.Storage
{
    public class ServerWriter : IServerWriter
    {
        private readonly string _root;
        private readonly ILocalWriter _reader = new LocalWriter();

        public ServerWriter(string root)
        {
            _root = root;
        }

        public bool Read<T>(string path, string name, ref T item)
        {
            var file = Path.Combine(_root, path, name + ".xml");
            return File.Exists(file) && _reader.Read(file, ref item);
        }

        public bool Write<T>(string path, string name, T item)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_root, path)).FullName;
            using (var stream = File.Create(Path.Combine(folder, name + ".xml")))
                new XmlSerializer(typeof(T)).Serialize(stream, item);
            return true;
        }
    }
}
