/*
 * Event data holding an asynchronous flag and a sound path, both set only by the constructor and
 * read-only outside the class.
 */
using System;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
    public class PerformBeepArguments : EventArgs
    {
        public bool Asynchronous { get; private set; }
        public string SoundPath { get; private set; }

        /// <summary>
        /// The path is stored as given, with no null or empty check.
        /// </summary>
        public PerformBeepArguments(bool asynchronous, string soundPath)
        {
            this.Asynchronous = asynchronous;
            this.SoundPath = soundPath;
        }
    }
}
