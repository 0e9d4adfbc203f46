// Stand-in for the maker's library Tobii.Gaming.Common.Net: its abstractions.
using System;

namespace Tobii.Gaming.Common.Net.Abstractions
{
    public interface ILogger
    {
        void Write(LogEntrySeverity logEntrySeverity, string message);
        void Write(LogEntrySeverity logEntrySeverity, Exception exception, string message);
    }

    public enum LogEntrySeverity
    {
        Verbose,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }

    public interface IPersister
    {
        T Load<T>(string instanceName);
        void Save<T>(T value, string instanceName);
    }

    public interface IFileSerializer
    {
        void Serialize<T>(T objectToSerialize, string filePath);
        T Deserialize<T>(string filePath);
    }

    public interface INameable
    {
        string Name { get; set; }
    }
}
