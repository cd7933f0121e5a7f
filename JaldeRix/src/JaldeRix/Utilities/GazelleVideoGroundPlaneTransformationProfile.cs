/*
 * Supplies fixed calibration constants for one camera model by overriding the base profile's
 * properties. Nothing is computed or stored, so every read returns the same values.
 */
using System.Windows;

namespace JaldeRix.Utilities
{
    /// <summary>
    /// Represents the video ground plane tranformation profile of a Gazelle camera
    /// </summary>
    internal sealed class GazelleVideoGroundPlaneTransformationProfile : VideoGroundPlaneTransformationProfile
    {
        public override double k
        {
            get
            {
                return 0.9922547024493846;
            }
        }

        public override double a
        {
            get
            {
                return 0.9371410975251819;
            }
        }

        public override double E
        {
            get
            {
                  return 0.035;
            }
        }

        public override Point LensOffset
        {
            get
            {
                // Point is a value type, so each caller gets its own copy, and changing it cannot
                // alter the profile.
                return new Point(-3, 0);
            }
        }
    }
}
