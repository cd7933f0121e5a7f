/*
 * Carries no data; subscribers react to the fact that the units changed.
 */
using VelriBex;

namespace EVRONO
{
    internal sealed class UnitsOfMeasurementChangedEvent : IPritaraEvent
    {
    }
}
