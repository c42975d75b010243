using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A span of time given by its start and end
    /// </summary>
    public interface ITimePosition
    {
        TimeSpan StartTime
        {
            get;
            set;
        }

        TimeSpan EndTime
        {
            get;
            set;
        }
    }

    internal enum PiconGrabberState
    {
        NoMedia,
        Processing,
        ImageReady,
        ImageFailed
    }

    public enum WaveFormats
    {
        Pcm = 1,
        Float = 3
    }
}
