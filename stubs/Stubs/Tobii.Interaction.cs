// Stand-in for Tobii.Interaction, the eye tracker's client library: a plain stand-in. No tracker
// is attached, so no gaze arrives and no connection is reported.
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public interface IHost
    {
        Streams Streams { get; }
        States States { get; }
    }

    public sealed class Host : IHost, IDisposable
    {
        public Context Context { get; } = new Context();
        public Streams Streams { get; } = new Streams();
        public States States { get; } = new States();

        /// <summary>There is no tracker to connect to.</summary>
        public void EnableConnection()
        {
        }

        public void Dispose()
        {
        }
    }

    public class Context
    {
        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionState State { get; set; }
    }

    public enum GazePointDataMode { Unfiltered, LightlyFiltered }

    public struct GazePointData
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class StreamData<T> : EventArgs
    {
        public T Data { get; set; }
    }

    public class Streams
    {
        /// <summary>
        /// The mode argument is ignored. In Tobii.Interaction it selects unfiltered or lightly
        /// filtered gaze.
        /// </summary>
        public GazePointDataStream CreateGazePointDataStream(GazePointDataMode mode, bool isEnabled)
            => new GazePointDataStream { IsEnabled = isEnabled };
    }

    public class GazePointDataStream
    {
        public event EventHandler<StreamData<GazePointData>> Next;
        public bool IsEnabled { get; set; }
    }

    public class States
    {
        public EngineStateObserver<Rectangle> CreateScreenBoundsObserver() => new EngineStateObserver<Rectangle>();
    }

    public class EngineStateValue<T>
    {
        public bool IsValid { get; set; }
        public T Value { get; set; }
    }

    /// <summary>CurrentValue stays null: no tracker reports a state.</summary>
    public sealed class EngineStateObserver<T> : IDisposable
    {
        public EngineStateValue<T> CurrentValue { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace Tobii.Interaction.Client
{
    public enum ConnectionState { Disconnected, Connected }
}

namespace Tobii.Interaction.Framework
{
    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
