using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorlaTia.BlackfinCore;

namespace JaldeRix.Utilities
{
    /// <summary>
    /// A class containing various ground plane transform utilities used in several applications
    /// </summary>
    class GroundPlaneTransformFunctions
    {
        /// <summary>
        /// Normalises a raw pixel position against a standard 1600x1200 image size
        /// </summary>
        /// <param name="p">Input point defined in the context of a 1600x1200 image</param>
        /// <returns>Normalized point, the return will fall within the 0...1.5 and 0...0.75 ranges. A flush
        /// height of 1 is assumed</returns>
        public static Point NormalizeRawPixel(Point p)
        {
            // For example, the pixel (800, 600) becomes (0.75, 0.375), the centre of the
            // normalised frame.
            double x = (p.X / 1600) * 1.5;
            double y = (p.Y / 1200) * 0.75;
            return new Point(x, y);
        }

        /// <summary>
        /// Transforms a normalized counter ground plane point to floating point ground plane
        /// </summary>
        /// <param name="p">Normalized point, will fall within the 0..1.5 and 0..0.75 ranges</param>
        /// <param name="height">Mounting height, in metres</param>
        /// <param name="profile">Video ground plane transformation profile</param>
        /// <returns>Floating point result that represents a position on the ground plane relative to the 
        /// counter origin. Expressed in metres in the range -2...2 and -2...2</returns>
        public static Point TransformGroundPlaneToVideo(Point p, double height, VideoGroundPlaneTransformationProfile profile)
        {
            // The inputs are in centimetres relative to the LED. The lens offset is removed and
            // the result is converted to metres before the radial mapping.
            double m = (p.X - profile.LensOffset.X) / 100;
            double n = (p.Y - profile.LensOffset.Y) / 100;

            double r1 = Math.Sqrt(Math.Pow(m, 2) + Math.Pow(n, 2));
            // Returning early for a point on the lens axis avoids dividing m and n by a zero
            // radius.
            if (r1 == 0)
            {
                return new Point(0, 0);
            }

            // A height equal to profile.E divides by zero here.
            double theta = profile.a * Math.Atan((profile.k * r1) / (profile.a * (height - profile.E)));

            double x = (m / r1) * theta;
            double y = (n / r1) * theta;

            return new Point(x, y);
        }

        /// <summary>
        /// Untransforms a counter point on the video screen to ground plane
        /// </summary>
        /// <param name="p">Input point to transform to a ground plane. Defined in the context of the normalized video image (0...1.5 width by 0...0.75 height)</param>
        /// <param name="height">Mounting height, in metres</param>
        /// <param name="profile">Video ground plane transformation profile</param>
        /// <returns>Floating point result that represents a position on the ground plane relative to the 
        /// counter origin. Expressed in metres in the range -2...2 and -2...2</returns>
        /// <remarks>
        /// Ensure that the input point is normalized to the correct stretch size for the binning mode
        /// that the device is running. First Generation devices must normalize their input to
        /// (0...1.24 width by 0...0.93 height) whereas second generation devices must normalize their input
        /// to (0...1.5 width by 0...0.75 height)
        /// </remarks>
        public static Point TransformVideoToGroundPlane(Point p, double height, VideoGroundPlaneTransformationProfile profile)
        {
            double a = p.X;
            double b = p.Y;

            // Both the zero check and the limit act on the radius from the origin, so the input is
            // expected to be centred, not in the 0 to 1.5 corner-based range.
            double r1 = Math.Sqrt(Math.Pow(a, 2) + Math.Pow(b, 2));
            if (r1 == 0)
            {
                return new Point(0, 0);
            }

            // Rejects radii of 1.49 and above, which keeps r1/a below pi/2 and so keeps the
            // tangent finite, since pi/2 times a is about 1.492 for the fourth generation profile.
            if (r1 >= 1.49)
            {
                throw new ArgumentException();
            }

            double d = (profile.a * (height - profile.E) * (Math.Tan(r1 / profile.a))) / profile.k;
            double x = (a / r1) * d;
            double y = (b / r1) * d;

            // Converts back to centimetres and adds the lens offset again, which reverses the
            // first steps of TransformGroundPlaneToVideo.
            return new Point(((x * 100) + profile.LensOffset.X),
                            ((y * 100) + profile.LensOffset.Y));
        }

        /// <summary>
        /// Splits a counting line (or two counting lines) into small divisible chunks for individual
        /// transformation
        /// </summary>
        /// <param name="countline">Counting line expressed in floating point, ground plane metres</param>
        /// <param name="split_size">Size of the individual split chunks, in metres</param>
        /// <returns>Divisible, flattened counting line in the form of points</returns>
        public static IEnumerable<Point> SplitLine(IEnumerable<Point> countline, double split_size)
        {
            // The output list
            List<Point> pl = new List<Point>();

            // Iterate over the countline
            for (int i = 0; i < countline.Count() - 1; i++)
            {
                // Reference the two points of the counting line
                Point p1 = countline.ElementAt(i);
                Point p2 = countline.ElementAt(i + 1);

                double length =
                    Math.Sqrt(Math.Pow((p2.Y - p1.Y), 2) + Math.Pow((p2.X - p1.X), 2));
                double theta = 0;

                // deltaY holds dy and deltaX holds dx, so theta =
                // atan(dy/dx) gives the segment's heading.
                double deltaY = (p2.Y - p1.Y);
                double deltaX = (p2.X - p1.X);

                // When dy is 0 and dx is negative, theta stays 0 and then gains pi below, giving a
                // heading pointing left.
                if (deltaX != 0 && deltaY != 0)
                {
                    theta = Math.Atan(deltaY / deltaX);
                }

                if (deltaX > 0 && deltaY < 0)
                {
                    theta += (2 * Math.PI);
                }

                if (deltaX < 0)
                {
                    theta += Math.PI;
                }

                if (deltaX == 0)
                {
                    if (deltaY > 0)
                    {
                        theta = Math.PI/2;
                    }
                    else if (deltaY < 0)
                    {
                        theta = 3*(Math.PI/2);
                    }
                }

                double x_add = split_size * Math.Cos(theta);
                double y_add = split_size * Math.Sin(theta);

                pl.Add(new Point(p1.X, p1.Y));
                // Adds floor(length/split_size) evenly spaced points and then the exact end point,
                // so the last chunk may be shorter and segments repeat their shared end point. A
                // split_size of 0 yields an infinite count.
                for (int j = (int)(length / split_size); j > 0; j-- )
                {
                    Point add = new Point((pl.Last().X + x_add), (pl.Last().Y + y_add));
                    pl.Add(add);
                }
                pl.Add(new Point(p2.X, p2.Y));
            }

            return pl;
        }

        /// <summary>
        /// x_m and y_m are half extents in metres and size is the step in centimetres. The result
        /// is a serpentine path of horizontal passes followed by vertical passes. For example,
        /// x_m=1, y_m=1, size=50 gives horizontal rows from -100 to 100 paired per 100 cm step. A
        /// size of 0 or less never ends the loops.
        /// </summary>
        public static FlashCountline GenerateGrid(int x_m, int y_m, int size)
        {
            FlashCountline returnVal = new FlashCountline();

                // Generate horizontal sweeps
            for (int i = -y_m * 100; i < y_m * 100; i += size*2)
            {
                // One way back
                for (int x = -x_m * 100; x <= x_m * 100; x += size)
                {
                    // Add a horizontal line
                    BlackfinPoint iameasurePoint = new BlackfinPoint();
                    iameasurePoint.ThePoint = new Point(x, i);
                    returnVal.PointList.Add(iameasurePoint);
                }

                BlackfinPoint iameasurePoint1 = new BlackfinPoint();
                // The bridge points join each row to the next row of the serpentine; the last
                // bridge in each pass can land on or beyond the far edge.
                iameasurePoint1.ThePoint = new Point(x_m * 100, i + size);
                returnVal.PointList.Add(iameasurePoint1);

                // Other way back
                for (int x = x_m * 100; x >= -x_m * 100; x -= size)
                {
                    // Add a horizontal line
                    BlackfinPoint iameasurePoint2 = new BlackfinPoint();
                    iameasurePoint2.ThePoint = new Point(x, i + size);
                    returnVal.PointList.Add(iameasurePoint2);
                }

                BlackfinPoint iameasurePoint3 = new BlackfinPoint();
                iameasurePoint3.ThePoint = new Point(-x_m * 100, i + size * 2);
                returnVal.PointList.Add(iameasurePoint3);
            }

            // WHERE horizontal is the shift direction
            // Generate a vertical sweeps to accompany the horizontal sweeps
            for (int i = -x_m * 100; i < x_m * 100; i += size * 2)
            {
                // Set of points to go up or down
                for (int y = y_m * 100; y >= -y_m * 100; y -= size)
                {
                    // Add a vertical line
                    BlackfinPoint iameasurePoint = new BlackfinPoint();
                    iameasurePoint.ThePoint = new Point(i, y);
                    returnVal.PointList.Add(iameasurePoint);
                }

                BlackfinPoint iameasurePoint2 = new BlackfinPoint();
                iameasurePoint2.ThePoint = new Point(i + size, -y_m * 100);
                returnVal.PointList.Add(iameasurePoint2);

                // Set of points to go the other way
                for (int y = -y_m * 100; y <= y_m * 100; y += size)
                {
                    // Add a vertical line
                    BlackfinPoint iameasurePoint = new BlackfinPoint();
                    iameasurePoint.ThePoint = new Point(i + size, y);
                    returnVal.PointList.Add(iameasurePoint);
                }

                BlackfinPoint iameasurePoint1 = new BlackfinPoint();
                iameasurePoint1.ThePoint = new Point(i + size*2, y_m * 100);
                returnVal.PointList.Add(iameasurePoint1);
            }

            return returnVal;
        }
    }
}
