using System;
using System.IO;
using VelriBex;

namespace EVRONO
{
    /// <summary>
    /// Asks for the diagnostic log of every unit to be saved to FileStream. SaveCompleted, when
    /// set, runs once the user closes the result; RetryHandler is offered when the save fails.
    /// </summary>
    internal sealed class SaveDiagnosticLogEvent : IPritaraEvent
    {
        internal Stream FileStream { get; set; }
        internal Action SaveCompleted { get; set; }
        internal Action RetryHandler { get; set; }
    }
}
