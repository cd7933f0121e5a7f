/*
 * Converts a counter's mounting height and lens angle into the width it can count, in whole
 * centimetres. RangePerCounter picks a formula by lens angle and coverage type: a straight-line
 * fit on height for Typical and Minimum, or CalculateMaxFOV for Maximum. It then scales the metre
 * result to centimetres and rounds it. The class keeps no state, so calls can be made in any
 * order.
 */
using System;
using System.Linq;
using System.Windows;
using DorlaTia.BlackfinCore;

namespace JaldeRix.Utilities
{
    /// <summary>
    /// Class definition for the FOV transformation utility class 
    /// </summary>
    static class FOVTransformFunctions
    {
        #region Static Properties

        /// <summary>
        ///  Approximate multipliers used for generating the 
        ///  digitized grid based from mounting height
        /// </summary>
        private const float TypicalCountRange40Deg = 0.62F;
        /// <summary>
        /// Typical and Minimum use the same multiplier for each angle, so their results differ only
        /// by the offset subtracted in RangePerCounter.
        /// </summary>
        private const float TypicalCountRange50Deg = 0.80F;
        private const float TypicalCountRange60Deg = 0.98F;
        private const float MinimumCountRange40Deg = 0.62F;
        private const float MinimumCountRange50Deg = 0.80F;
        private const float MinimumCountRange60Deg = 0.98F;

        #endregion

        #region Enums

        /// <summary>
        /// Enum representing the maximum coverage of the mounting height
        /// with the lens being oriented from a ceiling mount
        /// </summary>
        public enum CoverageType
        {
            Typical = 0,
            Minimum,
            Maximum
        }

        /// <summary>
        /// Enum representing the diagonal view angle of the camera
        /// </summary>
        public enum LensAngle
        {
            /// <summary>
            /// Each member's value equals its angle in degrees, so casting a member to int gives
            /// the angle.
            /// </summary>
            Degrees60 = 60,
            Degrees50 = 50,
            Degrees40 = 40
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Takes the height in centimetres and returns centimetres. For example, 300 cm with 60
        /// degrees and Typical gives 0.98 * 3.0 - 0.18 = 2.76 m, which returns 276.
        /// </summary>
        public static int RangePerCounter(int mountingHeightCM, LensAngle lensAngle, CoverageType coverageType)
        {
            // An angle or coverage value that no branch matches leaves this at zero, so the method
            // returns 0 instead of throwing.
            float countRange = 0.0F;
            // Convert mount height to Meters
            float mountHeightMeters = (float)mountingHeightCM/100.0F;
            
            if( lensAngle == LensAngle.Degrees60 )
            {
                if( coverageType == CoverageType.Maximum )
                    countRange = CalculateMaxFOV(mountHeightMeters,lensAngle);
                else if( coverageType == CoverageType.Typical )
                    countRange = (TypicalCountRange60Deg*mountHeightMeters - 0.18F);
                else if( coverageType == CoverageType.Minimum) 
                    countRange = (MinimumCountRange60Deg*mountHeightMeters - 0.37F);
            }
            else if( lensAngle == LensAngle.Degrees50)
            {
                if( coverageType == CoverageType.Maximum )
                    countRange = CalculateMaxFOV(mountHeightMeters, lensAngle);
                else if( coverageType == CoverageType.Typical )
                    countRange = (TypicalCountRange50Deg * mountHeightMeters - 0.21F);
                else if( coverageType == CoverageType.Minimum )
                    countRange = (MinimumCountRange50Deg * mountHeightMeters - 0.39F);
            }
            else if( lensAngle == LensAngle.Degrees40)
            {
                if( coverageType == CoverageType.Maximum )
                    countRange = CalculateMaxFOV(mountHeightMeters, lensAngle);
                else if( coverageType == CoverageType.Typical )
                    countRange = (TypicalCountRange40Deg * mountHeightMeters - 0.16F);
                else if( coverageType == CoverageType.Minimum )
                    countRange = (MinimumCountRange40Deg * mountHeightMeters - 0.32F);
            }

            // Rounds half away from zero, because the cast to int truncates toward zero. For
            // example, a Minimum 60-degree range at 30 cm is -0.076 m, and -7.6 - 0.5 = -8.1
            // truncates to -8.
            return (int)(countRange*100  + (float)((countRange < 0) ? -0.5 : 0.5));
        }

        /// <summary>
        /// Takes the height in metres. The three branches share one shape and differ only in their
        /// fixed constants, plus the 1.625 step in the 40-degree branch.
        /// </summary>
        public static float CalculateMaxFOV(float mountingHeight, LensAngle lensAngle)
        {
            float myFOV;
            float focalLength = 8.0F;
            float calcFOV = 0.0F;

            if( focalLength < 1.0e-6 )
            {
                return (0);
            }

            if (lensAngle == LensAngle.Degrees60)
            {
                // Focal length sits in both the numerator and the denominator, so myFOV depends
                // only on the tangent term and the fixed divisor.
                myFOV = ((float)(focalLength * Math.Tan((focalLength / 11.0))) / (0.09090909F * focalLength)); //  Calculate FOV enabling strict FM calulations by protecting against the potential for / 0
                float mountingHeightPost24 = mountingHeight - 0.95F;
                // As the shifted height nears 0.8 m, this denominator nears zero, so FOV_optical
                // grows without bound; float division by zero gives infinity, not an exception.
                float FOV_optical = (8.0F * mountingHeightPost24) / (0.5674302F * (mountingHeightPost24 * mountingHeightPost24 - 0.64000005F));
                float FOV_mechanical = (8.0F) / (mountingHeight * 0.5674302F);
                float FOV_limit = (FOV_optical * 2.0F) / (FOV_optical - FOV_mechanical);

                // Picks the mechanical formula when myFOV is above the limit, and the optical
                // ratio otherwise.
                if (myFOV > FOV_limit)
                {
                    calcFOV = ((myFOV - 2.0F) / FOV_mechanical);
                }
                else
                {
                    calcFOV = (myFOV / FOV_optical);
                }
            }

            else if (lensAngle == LensAngle.Degrees50)
            {
                myFOV = ((float)(focalLength * Math.Tan((focalLength / 12.0))) / (0.083333336F * focalLength)); //  Calculate FOV enabling strict FM calulations by protecting against the potential for / 0
                float mountingHeightPost24 = mountingHeight - 0.95F;
                float FOV_optical = (8.0F * mountingHeightPost24) / (0.46242774F * (mountingHeightPost24 * mountingHeightPost24 - 0.64000005F));
                float FOV_mechanical = (8.0F) / (mountingHeight * 0.46242774F);
                float FOV_limit = (FOV_optical * 2.0F) / (FOV_optical - FOV_mechanical);

                if (myFOV > FOV_limit)
                {
                    calcFOV = ((myFOV - 2.0F) / FOV_mechanical);
                }
                else
                {
                    calcFOV = (myFOV / FOV_optical);
                }
            }
            

            else if (lensAngle == LensAngle.Degrees40)
            {
                myFOV = ((float)(focalLength * Math.Tan((double)(focalLength / 14.1908F))) / (0.070468195F * focalLength)); //  Calculate FOV enabling strict FM calulations by protecting against the potential for / 0
                float mountingHeightPost24 = mountingHeight - 0.95F;
                float FOV_optical = (8.0F * mountingHeightPost24) / (0.36409247F * (mountingHeightPost24 * mountingHeightPost24 - 0.64000005F));
                float FOV_mechanical = (8.0F) / (mountingHeight * 0.36409247F);
                // Here the limit scales by 1.625 instead of 2.0, and the mechanical branch below
                // subtracts the same 1.625.
                float FOV_limit = (FOV_optical * 1.625F) / (FOV_optical - FOV_mechanical);


                if (myFOV > FOV_limit)
                {
                    calcFOV = ((myFOV - 1.625F) / FOV_mechanical);
                }
                else
                {
                        calcFOV = (myFOV / FOV_optical);
                }
            }
            else
            {
                // Only RangePerCounter's Maximum path reaches this method, and it passes only the
                // three defined angles, so this throw is hit only by direct callers.
                throw (new System.NotSupportedException("FOV requested is not currently supported"));
            }

            // The doubled value is what RangePerCounter treats as metres and scales by 100.
            return (calcFOV * 2.0F);
        }

        #endregion
    }
}
