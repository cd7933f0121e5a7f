using System.Windows;

namespace JaldeRix.Utilities
{
    /// <summary>
    /// Base class for a video ground plane transformation profile. Each product generation (not firmware
    /// generation) has a subclass instance
    /// </summary>
    abstract class VideoGroundPlaneTransformationProfile
    {
        /// <summary>
        /// The k-coefficient of the video ground plane transformation
        /// </summary>
        public abstract double k { get; }

        /// <summary>
        /// The a-coefficient of the video ground plane transformation
        /// </summary>
        public abstract double a { get; }

        /// <summary>
        /// The E-coefficient of the video ground plane transformation
        /// </summary>
        public abstract double E { get; }

        /// <summary>
        /// Accounts for the relative offset of the lens in this product generation in relation to the
        /// green LED position.
        /// </summary>
        public abstract Point LensOffset { get; }
    }

    /// <summary>
    /// Transformation profiles for fourth generation hardware and firmware updates of such
    /// </summary>
    sealed class FourthGenVideoGroundPlaneTransformationProfile : VideoGroundPlaneTransformationProfile
    {
        /// <summary>
        /// The k-coefficient of the video ground plane transformation
        /// </summary>
        public override double k
        {
            // The fixed coefficients feed the arctangent mapping theta = a*atan(k*r/(a*(h-E))) and
            // its inverse; changing them changes both directions together.
            get { return 1.169900865777669; }
        }

        /// <summary>
        /// The a-coefficient of the video ground plane transformation
        /// </summary>
        public override double a
        {
            get { return 0.950069510119638; }
        }

        /// <summary>
        /// The E-coefficient of the video ground plane transformation
        /// </summary>
        public override double E
        {
            get { return 0.04; }
        }

        /// <summary>
        /// Accounts for the relative offset of the lens in this product generation in relation to the
        /// green LED position.
        /// </summary>
        public override Point LensOffset
        {
            // The offset is in centimetres: the lens sits 7.45 cm along Y from the LED, the unit
            // the transforms use when adding and removing it.
            get { return new Point(0, 7.45); }
        }
    }
}
