/*
 * Starts CefSharp with the given settings, turning off its automatic shutdown on exit, and shuts
 * it down when native resources are disposed.
 */
using CefSharp;
using Tobii.Gaming.Common.Net;

namespace SoldaFen
{
    public class Cef : DisposableBase
    {
        public Cef(AbstractCefSettings settings)
        {
            CefSharpSettings.ShutdownOnExit = false;
            CefSharp.Cef.Initialize(settings);
        }

        protected override void DisposeNativeResources()
        {
            CefSharp.Cef.Shutdown();
        }
    }
}
