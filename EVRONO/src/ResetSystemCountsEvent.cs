/*
 * Requests a counts reset; the handler reports its bool result through CompletionHandler.
 */
using System;
using VelriBex;

namespace EVRONO
{
    public sealed class ResetSystemCountsEvent : IPritaraEvent
    {
        public Action<bool> CompletionHandler { get; set; }
    }
}
