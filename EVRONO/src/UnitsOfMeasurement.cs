/*
 * Pairs a unit of measurement with its display text; ToString returns that text, so lists showing
 * items by ToString display it.
 */
using System.Windows;

using JaldeRix.Commands;

namespace EVRONO
{
    public class UnitsOfMeasurement
    {
        public JaldeRix.UnitOfMeasurement Measurement { get; set; }
        public string MeasurementString { get; set; }
        public override string ToString()
        {
            return MeasurementString.ToString();
        }
    }
}
