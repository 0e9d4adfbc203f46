// Stand-in for the overlay renderer, a separate program that draws the gaze overlay on screen.
// It reads the settings lines that OverlayProcess writes to its standard input until the input
// ends, and draws nothing.
using System;

namespace OverlayRenderer
{
    public static class Program
    {
        public static void Main()
        {
            while (Console.In.ReadLine() != null)
            {
            }
        }
    }
}
