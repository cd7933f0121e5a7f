/*
 * Builds drawing geometry for a polyline of screen points: an optional normal line with a
 * triangular arrowhead at every point, the midpoint of every segment, and an optional arrow behind
 * the first point showing which way the line runs. The public method walks the points once and
 * appends its results to the caller's lists without clearing them. Interior normals come from
 * CalculateIndividualNormal, and the two end points use their single neighbouring segment. When
 * the direction arrow is requested, it is appended to the normals list after all per-point
 * normals, so it is always the last entry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using VelriBex;
using System.Collections.ObjectModel;

namespace JaldeRix
{
    /// <summary>
    /// Stateless helper; every result is returned through the caller-supplied collections.
    /// </summary>
    public class Countline
    {
		// draw arrows is primarily used in the area function
        public static void CalculateNormalsArrowsAndMidPoints(IList<Point> rawPoints, ref  List<NormalData> normals, 
					ref ObservableCollection<Point> midPoints, bool maxMidPointsReached, bool drawArrows, bool drawLineDirectionIndicator)
        {
            // A null list or one with fewer than two points adds nothing to any output list.
            if (rawPoints != null && rawPoints.Count >= 2)
            {
                for (int i = 0; i < rawPoints.Count; i++)
                {
                    if (drawArrows) // then calculate normal
                    {
                        Line normLine = null;

                        // End points have only one neighbour, so the normal is taken straight from
                        // that segment instead of averaging two segments.
                        if (i == 0 || i == rawPoints.Count - 1)
                        {
                            // For first (0,0) and next (10,0), Atan2(-10, 0) is -PI/2, so the
                            // angle becomes 3PI/2 and the normal ends at (0,-25), perpendicular to
                            // the segment.
                            double angle = System.Math.PI;
                            normLine = new Line();
                            normLine.X1 = rawPoints[i].X;
                            normLine.Y1 = rawPoints[i].Y;
                            if (i == rawPoints.Count - 1)
                            {
                                angle -= System.Math.Atan2((rawPoints[i-1].X - rawPoints[i].X), (rawPoints[i-1].Y - rawPoints[i].Y));
                            }
                            else
                            {
                                angle -= System.Math.Atan2((rawPoints[i].X - rawPoints[i+1].X), (rawPoints[i].Y - rawPoints[i+1].Y));
                            }
                            // End-point normals are always 25 units long, matching the length that
                            // CalculateIndividualNormal scales interior normals to.
                            normLine.X2 = rawPoints[i].X + 25*System.Math.Cos(angle);
                            normLine.Y2 = rawPoints[i].Y + 25*System.Math.Sin(angle);

                        }
                        else
                        {
                            // Only reached when i has both a previous and a next point, so the i-1
                            // and i+1 indexing stays in range.
                            normLine = CalculateIndividualNormal(rawPoints[i-1], rawPoints[i], rawPoints[i+1]);
                        }

                        double normLineX = normLine.X2 - normLine.X1;
                        double normLineY = normLine.Y2 - normLine.Y1;

                        // calculate arrows

                        double arrowSizeFactor = .20;
                        // The triangle's base straddles the normal's far end, offset sideways by
                        // 0.2 of the normal vector, and its apex lies 0.2 of the vector beyond
                        // that end. For a 25-unit normal that gives a base 10 wide and a height of
                        // 5.
                        PointCollection normalArrowPointCol = new PointCollection();

                        // calculate points of the arrowheads
                        normalArrowPointCol.Add(new Point(normLine.X2 - normLineY * arrowSizeFactor,
                            normLine.Y2 + normLineX * arrowSizeFactor));
                        normalArrowPointCol.Add(new Point(normLine.X2 + normLineX * arrowSizeFactor,
                            normLine.Y2 + normLineY * arrowSizeFactor));
                        normalArrowPointCol.Add(new Point(normLine.X2 + normLineY * arrowSizeFactor,
                            normLine.Y2 - normLineX * arrowSizeFactor));

                        // Each normal is appended in point order, so entry i matches rawPoints[i]
                        // while drawArrows is set.
                        NormalData n = new NormalData();
                        n.arrowPoints = normalArrowPointCol;
                        n.normalLine = normLine;
                        normals.Add(n);

                    }

                    // calculate and save midpoints
                    if (i < rawPoints.Count - 1 && !maxMidPointsReached) // midpoint
                    {
                        // Segment i gets its midpoint here, giving Count-1 midpoints per call.
                        // maxMidPointsReached is read once per call and does not change inside the
                        // loop.
                        Point p = new Point();
                        p.X = (rawPoints[i].X + rawPoints[i + 1].X) / 2.0;
                        p.Y = (rawPoints[i].Y + rawPoints[i + 1].Y) / 2.0;
                        midPoints.Add(p);
                    }

                } // end point loop

                // The arrow is drawn along the first segment, extended backwards from
                // rawPoints[0].
                if (drawLineDirectionIndicator)
                {
                    double directionX = (rawPoints[1].X - rawPoints[0].X);
                    double directionY = (rawPoints[1].Y - rawPoints[0].Y);
                    // Zero components are replaced by 1, which tilts a purely horizontal or
                    // vertical segment slightly but keeps the distance below from being zero.
                    if (directionX == 0)
                    {
                        directionX = 1;
                    }
                    if (directionY == 0)
                    {
                        directionY = 1;
                    }
                    // For (0,0) to (10,0) the direction becomes (10,1), which normalises to about
                    // (0.995,0.0995) and scales to (29.85,2.985), a 30-unit vector.
                    double distance = Math.Sqrt(directionX * directionX + directionY * directionY);
                    directionX /= distance;
                    directionY /= distance;
                    directionX *= 30;
                    directionY *= 30;
                    // The line runs 30 units from the first point away from the second point.
                    double newx = rawPoints[0].X - directionX;
                    double newy = rawPoints[0].Y - directionY;
                    Line normLine = new Line();
                    normLine.X1 = rawPoints[0].X;
                    normLine.X2 = newx;
                    normLine.Y1 = rawPoints[0].Y;
                    normLine.Y2 = newy;

                    double normLineX = normLine.X2 - normLine.X1;
                    double normLineY = normLine.Y2 - normLine.Y1;

                    // calculate arrows

                    double arrowSizeFactor = .5;
                    // The tip sits at the far end (X2,Y2). The two wings are set back toward
                    // rawPoints[0] by half the line vector and pushed sideways by half its length
                    // on either side.
                    PointCollection normalArrowPointCol = new PointCollection();

                    // calculate points of the arrowheads
                    normalArrowPointCol.Add(new Point(normLine.X2 + (-normLineX - normLineY) * arrowSizeFactor,
                        normLine.Y2 + (-normLineY + normLineX) * arrowSizeFactor));
                    normalArrowPointCol.Add(new Point(normLine.X2,
                        normLine.Y2));
                    normalArrowPointCol.Add(new Point(normLine.X2 + (-normLineX + normLineY) * arrowSizeFactor,
                        normLine.Y2 + (-normLineY - normLineX) * arrowSizeFactor));

                    NormalData n = new NormalData();
                    n.arrowPoints = normalArrowPointCol;
                    n.normalLine = normLine;
                    normals.Add(n);

                }

            }


        }

        /// <summary>
        /// Returns a normal from current whose length is 25 in the usual case and 50 when the two
        /// neighbours lie on the same side. Its side depends on which way the path bends at
        /// current.
        /// </summary>
        private static Line CalculateIndividualNormal(Point before, Point current, Point after)
        {

            Line normLine = new Line();

            // calculate normlized normal line (of both line A: current - before and line B: current - after

            double fromBeforeX = (int)before.X - (int)current.X;
            // Coordinates are truncated to whole numbers before subtracting, so sub-pixel offsets
            // are ignored.
            double fromBeforeY = (int)before.Y - (int)current.Y;

            double toAfterX = (int)after.X - (int)current.X;
            double toAfterY = (int)after.Y - (int)current.Y;

            // A zero component becomes 1 so that neither length below can be zero.
            if (fromBeforeX == 0)
            {
                fromBeforeX = 1;
            }

            if (toAfterX == 0)
            {
                toAfterX = 1;
            }

            if (fromBeforeY == 0)
            {
                fromBeforeY = 1;
            }

            if (toAfterY == 0)
            {
                toAfterY = 1;
            }

            normLine.X1 = current.X;
            normLine.Y1 = current.Y;

            // length and normlizing

            double length = Math.Sqrt(toAfterX * toAfterX + toAfterY * toAfterY);
            // Both neighbour directions are scaled to unit length so that each has equal weight in
            // the average.
            toAfterX /= length;
            toAfterY /= length;

            length = Math.Sqrt(fromBeforeX * fromBeforeX + fromBeforeY * fromBeforeY);
            fromBeforeX /= length;
            fromBeforeY /= length;

            // get average of normalized line A and normalized line B (examples: current at base, before at top, after at right)
            // newX = -1/sqrt(2), newY = -1/sqrt(2)
            double newX = .5 * fromBeforeX + 0.5 * toAfterX;
            // The average points along the bisector of the angle at current. It is zero when
            // before and after lie exactly opposite each other.
            double newY = .5 * fromBeforeY + 0.5 * toAfterY;

            // get cross product - tells which way things bend
            double cpz = toAfterX * fromBeforeY - toAfterY * fromBeforeX;
            // The cross product's sign reduces cpz to +1, -1 or 0.
            if (cpz != 0)
            {
                cpz /= Math.Abs(cpz);
            }

            // less sensitive normalized normal length is larger
            double lessSensitivity = 0;
            if (cpz != 0)
            {
                // With cpz = ±1 this equals ±0.002 times the bisector length, so the division
                // below rescales the bisector to exactly 25 units. A negative cpz flips it to the
                // other side.
                lessSensitivity = Math.Sqrt(newX * newX + newY * newY) * .001 / (cpz * 0.5);

                }
            else
            {
                // With cpz 0 but a nonzero bisector, the neighbours point the same way, and the
                // same scaling yields a 50-unit normal.
                lessSensitivity = Math.Sqrt(newX * newX + newY * newY) * .001;

            }

            if (lessSensitivity != 0)
            {
                // normalized normal in direction we're going
                // multiplying by constant facor to make line bigger
                newX /= lessSensitivity * 20;
                // For before (-3,-4), current (0,0) and after (4,-3): the average is (0.1,-0.7)
                // and cpz is -1, so new becomes about (-3.54,24.75) and the normal ends at
                // (3.54,-24.75), 25 units along the bisector.
                newY /= lessSensitivity * 20;

                // Subtracting places the end opposite new, so the sign of lessSensitivity decides
                // the side.
                normLine.X2 = current.X - newX;
                normLine.Y2 = current.Y - newY;
            }
            else
            {
                // A zero bisector falls back to the end-point formula on the current-to-after
                // segment, giving a 25-unit perpendicular.
                double angle = System.Math.PI;
                angle -= System.Math.Atan2((current.X - after.X), (current.Y - after.Y));
                normLine.X2 = current.X + 25 * System.Math.Cos(angle);
                normLine.Y2 = current.Y + 25 * System.Math.Sin(angle);

            }

            return normLine;

        }
    } // end class
}
