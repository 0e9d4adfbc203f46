using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SoldaFen.Model.Hotkeys
{
    /// <summary>
    /// One system-wide key combination, Ctrl+Shift+G. It is registered for the thread that creates
    /// it, which must be the UI thread, and runs the action there on each press.
    /// </summary>
    public sealed class GlobalHotkey : IDisposable
    {
        private const int WmHotkey = 0x0312;
        private const int HotkeyId = 0x4701;
        private const uint ModControl = 0x0002;
        private const uint ModShift = 0x0004;
        private const uint ModNoRepeat = 0x4000;
        private const uint VirtualKeyG = 0x47;

        private readonly Action _action;
        private readonly bool _isRegistered;

        public GlobalHotkey(Action action)
        {
            _action = action;
            // Without a window, WM_HOTKEY is posted to this thread's message queue.
            _isRegistered = RegisterHotKey(IntPtr.Zero, HotkeyId, ModControl | ModShift | ModNoRepeat, VirtualKeyG);
            ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
        }

        public string KeyCombination => "Ctrl+Shift+G";

        public void Dispose()
        {
            ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
            if (_isRegistered)
                UnregisterHotKey(IntPtr.Zero, HotkeyId);
        }

        private void OnThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == WmHotkey && msg.wParam.ToInt32() == HotkeyId)
            {
                _action();
                handled = true;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
