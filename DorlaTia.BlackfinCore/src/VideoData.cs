/*
 * Two holders for video results: VideoStatus has a recording flag, session count and progress with
 * public setters, while VideoCapacity's maximum and available session counts are set only by its
 * internal constructor.
 */
using DorlaTia.BlackfinCore;

namespace DorlaTia.BlackfinCore
{
    class VideoStatus
    {
        public bool IsRecording { get; set; }
        public uint SessionsCount { get; set; }
        public float RecordingProgress { get; set; }

        internal VideoStatus(bool isRecording, uint nSessions, float progress)
        {
            IsRecording = isRecording;
            SessionsCount = nSessions;
            RecordingProgress = progress;
        }
    }

    class VideoCapacity
    {
        public ushort MaxSessions { get; private set; }
        public ushort AvailableSessions { get; private set; }

        internal VideoCapacity(ushort maxSessions, ushort availableSessions)
        {
            MaxSessions = maxSessions;
            AvailableSessions = availableSessions;
        }
    }
}
