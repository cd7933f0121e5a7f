using System;
using System.Collections.Generic;
using System.Windows;
using DorlaTia.BlackfinCore;

namespace Pritara.ApiExtensions
{
    /// <summary>
    ///     Pathmap data source
    /// </summary>
    internal abstract class PathMapDataSource
    {
        /// <summary>
        ///     Delegate used to send pathmap data source
        /// </summary>
        /// <param name="origin">Location of the map</param>
        /// <param name="bitmap">Bitmap representation of the map</param>
        /// <param name="heightWidth">Sise of the map</param>
        /// <param name="boundaries">Polylines that outline objects on the map</param>
        public delegate void GotPathmapDataSetEvent(Point origin, byte[] bitmap, Tuple<short,short> heightWidth,
            List<List<Point>> boundaries);

        /// <summary>
        ///     Event used when data was received, final data will be sent using this event.
        /// </summary>
        public event GotPathmapDataSetEvent GotPathmapDataSetHandler;

        /// <summary>
        ///     Processes pathmap data. This will be combined with other pathmaps, processed, and then sent to the viewer.
        /// </summary>
        /// <param name="pathmaps">List of pathmaps sent from the sensor</param>
        protected void ProcessPathMapData(List<PathMapData> pathmaps)
        {
            // Returns null for an empty list, and ProcessMap then returns null, so nothing is
            // raised for an empty batch.
            PathMapData combinedMap = PathMapFunctions.CombineMaps(pathmaps);

            // ProcessMap blurs and gamma-corrects PathMap in place, so the bitmap built below
            // shows the processed map, not the raw one.
            List<List<Point>> boundaries = PathMapFunctions.ProcessMap(combinedMap);

            // The event fires only when boundaries were traced, which needs a non-null InitNMap,
            // and only if someone has subscribed.
            if (boundaries != null && GotPathmapDataSetHandler != null)
            {
                // The origin Y is the combined map's maximum Y, not its minimum, as CombineMaps
                // sets it.
                GotPathmapDataSetHandler(new Point(combinedMap.X, combinedMap.Y), MapToBitmap(combinedMap),
                    new Tuple<short, short>(combinedMap.Height, combinedMap.Width), boundaries);
            }
        }

        /// <summary>
        ///     Converts pathmap data to a bitmap representation
        /// </summary>
        /// <param name="map">Map to convert</param>
        /// <returns>Bitmap representation of the data</returns>
        private byte[] MapToBitmap(PathMapData map)
        {
            if (map == null)
            {
                throw new ArgumentNullException("map");
            }

            // Four bytes per cell, one row after another, with no row padding.
            var bitmap = new byte[map.Width * map.Height * 4];

            for (int r = 0; r < map.Height; r++)
            {
                for (int c = 0; c < map.Width; c++)
                {
                    int i = r * map.Width + c;

                    // Scales by 1.4 and clamps to 255, so any value of 183 or more shows at full
                    // strength.
                    byte p = Convert.ToByte(Math.Min(255, 1.4 * map.PathMap[i]));

                    // The first byte takes the value itself and the last byte is always equal to
                    // it, so p = 255 gives 255, 6, 19, 255.
                    bitmap[i * 4] = p;
                    bitmap[i * 4 + 1] = (byte) (6 * (p / 255d));
                    bitmap[i * 4 + 2] = (byte) (19 * (p / 255d));
                    bitmap[i * 4 + 3] = (byte) (255 * (p / 255d));
                }
            }

            return bitmap;
        }
    }
}
