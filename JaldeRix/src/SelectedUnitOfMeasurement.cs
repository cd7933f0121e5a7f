/*
 * Pairs a unit abbreviation string with a numeric pixel conversion value.
 */
namespace JaldeRix
{
    public class SelectedUnitOfMeasurement
    {
        public string Abv { get; set; }
        public double PixelConv { get; set; }
    }
}
