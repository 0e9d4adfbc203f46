// Stand-in for the maker's library Tobii.Gaming.Common.Net: persists each instance as one file.
using System.IO;
using Tobii.Gaming.Common.Net.Abstractions;

namespace Tobii.Gaming.Common.Net
{
    public class FilePersister : IPersister
    {
        private readonly string _folder;
        private readonly IFileSerializer _serializer;

        public FilePersister(string folder, IFileSerializer serializer)
        {
            _folder = folder;
            _serializer = serializer;
        }

        /// <summary>
        /// What the serializer gives for a missing file: null for a reference type.
        /// </summary>
        public T Load<T>(string instanceName) => _serializer.Deserialize<T>(GetFilePath(instanceName));

        public void Save<T>(T value, string instanceName) => _serializer.Serialize(value, GetFilePath(instanceName));

        private string GetFilePath(string instanceName) => Path.Combine(_folder, instanceName + ".xml");
    }
}
