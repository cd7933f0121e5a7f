/*
 * Merges path maps from several sensors into one grid and extracts object outlines from it.
 * CombineMaps places each sensor's grid into one bounding grid at 10 coordinate units per cell and
 * rescales values to 0-255. ProcessMap then changes that combined map in place. It blurs and
 * gamma-adjusts PathMap, and runs InitNMap through blur, threshold, speck removal, dilation, hole
 * filling, region labelling and border tracing. All helpers read row-major byte arrays indexed
 * row*width+column, and most overwrite their input, so the order matters: labelling expects 0/255
 * data, and tracing expects the compact labels labelling writes back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DorlaTia.BlackfinCore;

namespace Pritara.ApiExtensions
{
    internal static class PathMapFunctions
    {
        /// <summary>
        /// Option codes shared by RegionLabelling and BorderTracing; ProcessMap labels regions with
        /// Connect4 but traces their outlines with Connect8.
        /// </summary>
        public const int Connect4 = 1;
        public const int Connect8 = 2;

        /// <summary>
        /// Process the raw 'pathmap' and return a list of list of Polygon boundaries of detected objects
        /// </summary>
        /// <param name="m_combinedMap">Pathmaps that have been combined into one large map</param>
        internal static List<List<Point>> ProcessMap(PathMapData m_combinedMap)
        {
            // A null map gives null, which callers treat as no boundaries; otherwise the map's
            // arrays are overwritten, so the passed PathMapData no longer holds the combined
            // values afterwards.
            if (m_combinedMap == null)
            {
                return null;
            }

            // Blur the combined path map
            if (m_combinedMap.PathMap != null)
            {
                // Input and output are the same array here; Blurring copies the input into its own
                // padded buffer before writing anything, so this is harmless.
                Blurring(m_combinedMap.PathMap, m_combinedMap.PathMap, m_combinedMap.Width, m_combinedMap.Height);
                // Only PathMap is changed by these two steps; it plays no part in the boundaries
                // returned below.
                EnhanceContrast(m_combinedMap.PathMap, 2.3); // gamma = 2.3
            }

            // Blur the combined init map
            if (m_combinedMap.InitNMap != null)
            {
                // Smoothing before thresholding joins nearby weak responses into one blob instead
                // of scattered pixels; Blurring also rescales so the strongest value becomes 255.
                Blurring(m_combinedMap.InitNMap, m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);

                // Set the threshold level that rejects >= 10% of Maxamum Value  
                byte threshold = GetThreshold(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height, 10.0);


                // Binarize 
                Threshold(m_combinedMap.InitNMap, threshold, true);

                // Remove a isolated single pixel
                RemoveIsolatedPixel(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);

                // Dilate8 only ever writes 255 into its output, so it needs a fresh zero-filled
                // array separate from its input; dilating in place would make newly set pixels act
                // as seeds and smear the blob right and down.
                var dilateData = new byte[m_combinedMap.InitNMap.Length];
                // Finatten the  object edge
                Dilate8(m_combinedMap.InitNMap, dilateData, m_combinedMap.Width, m_combinedMap.Height);
                // Replacing the array reference leaves the caller's map holding the dilated image.
                m_combinedMap.InitNMap = dilateData;

                // Refill small holes
                RemoveSinglePixelHole(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height);

                // Labeling 
                RegionLabelling(m_combinedMap.InitNMap, m_combinedMap.Width, m_combinedMap.Height, Connect4);

                // BorderTracing marks traced contour pixels in this second, zeroed array so it can
                // tell which edge pixels already belong to a stored outline; the labelled map
                // itself is only read.
                var traceData = new byte[m_combinedMap.InitNMap.Length];
                // The returned lists hold column and row positions in the combined grid, not the
                // coordinate units of X and Y.
                return BorderTracing(m_combinedMap.InitNMap, traceData, m_combinedMap.Width, m_combinedMap.Height, Connect8);
            }

            // Reached only when InitNMap is null; the adjusted PathMap is kept but no boundaries
            // are produced.
            return null;
        }

        /// <summary>
        /// Combine  maps to one large Pathmap  
        /// </summary>
        /// <param name="m_maps">List of path maps to combine</param>
        internal static PathMapData CombineMaps(List<PathMapData> m_maps)
        {
            // An empty list yields null, which ProcessMap passes straight on as null; otherwise
            // the result takes the ID of the first map.
            if (m_maps.Count == 0)
            {
                return null;
            }

            var combineMap = new PathMapData(m_maps[0].ID);

            // Gets gather map size   
            short minX = m_maps[0].X;
            // Each map covers Width*10 by Height*10 units from its X,Y, so one cell spans 10
            // units; the bounds start at the first map's corner and widen to the union of all the
            // rectangles.
            short maxX = m_maps[0].X;
            short minY = m_maps[0].Y;
            short maxY = m_maps[0].Y;

            foreach (var map in m_maps)
            {
                if (map.X + map.Width*10 > maxX)
                {
                    maxX = (short) (map.X + map.Width*10);
                }

                if (map.Y + map.Height*10 > maxY)
                {
                    maxY = (short) (map.Y + map.Height*10);
                }
                if (map.X < minX)
                {
                    minX = map.X;
                }
                if (map.Y < minY)
                {
                    minY = map.Y;
                }
            }

            // Example: map A at X=0,Y=0 with 5x4 cells and map B at X=30,Y=20 with 5x4 cells give
            // minX=0, maxX=80, minY=0, maxY=60, so the grid is 8 cells wide and 6 high. Integer
            // division drops any partial cell.
            combineMap.Width = (short) ((maxX - minX)/10);
            combineMap.Height = (short) ((maxY - minY)/10);
            combineMap.X = minX;
            combineMap.Y = maxY;
            // Both grids are allocated even when no input has that array, so cells that no sensor
            // covers, or whose sensor array is null, stay 0; ProcessMap therefore always gets
            // non-null arrays from this method.
            combineMap.PathMap = new byte[combineMap.Width*combineMap.Height];
            combineMap.InitNMap = new byte[combineMap.Width*combineMap.Height];

            byte[] combinePathMap = combineMap.PathMap;
            byte[] combineInitNMap = combineMap.InitNMap;

            //  Combines all maps
            byte maxPath = 0;
            // Largest normalized values written so far, kept so the combined map can record its
            // own maxima at the end.
            byte maxInit = 0; // Maxamun point in pathmap


            foreach (var sensorPathmap in m_maps)
            {
                byte[] miniPathMap = sensorPathmap.PathMap;
                byte[] miniInitNMap = sensorPathmap.InitNMap;

                // Cell offsets of this sensor in the combined grid; minY and minX never exceed the
                // sensor's own Y and X, so Abs just returns the distance. In the example above,
                // map B lands at top=2, left=3 and fills rows 2-5, columns 3-7.
                int top = Math.Abs(minY - sensorPathmap.Y)/10;
                int left = Math.Abs(minX - sensorPathmap.X)/10;

                int width = sensorPathmap.Width;
                int height = sensorPathmap.Height;


                // Pathmap
                for (int r = 0; r < height; r++)
                {
                    for (int c = 0; c < width; c++)
                    {
                        // A null sensor array leaves its cells at 0; the test sits inside the loop
                        // so the NMap step for the same cell still runs.
                        if (sensorPathmap.PathMap != null)
                        {
                            byte val = miniPathMap[r*width + c];

                            // normalize to 0-255
                            if (sensorPathmap.PathFmax == 0)
                            {
                                // A zero maximum gives no scale, so the whole sensor contributes
                                // zeros instead of dividing by zero.
                                val = 0;
                            }
                            else
                            {
                                // Scales so this sensor's maximum maps to 255, truncating: a value
                                // of 40 with PathFmax 80 gives 127.5, stored as 127. Every sensor
                                // is scaled by its own maximum.
                                val = (byte) (255.0*val/sensorPathmap.PathFmax);
                            }

                            maxPath = Math.Max(val, maxPath);
                            // Overlapping sensors are not blended; whichever map comes later in
                            // the list overwrites the cell.
                            combinePathMap[(r + top)*combineMap.Width + c + left] = val;
                        }

                        // NMap
                        if (sensorPathmap.InitNMap != null)
                        {
                            byte val = miniInitNMap[r*width + c];


                            // normalize to 0-255
                            if (sensorPathmap.InitNFmax == 0)
                            {
                                val = 0;
                            }
                            else
                            {
                                // Same per-sensor rescale as the path values, using InitNFmax as
                                // the divisor.
                                val = (byte) (255.0*val/sensorPathmap.InitNFmax);
                            }

                            maxInit = Math.Max(val, maxInit);
                            combineInitNMap[(r + top)*combineMap.Width + c + left] = val;
                        }
                    }
                }
            }

            // These maxima describe the combined, already normalized grids rather than any raw
            // sensor scale.
            combineMap.PathFmax = maxPath;
            combineMap.InitNFmax = maxInit;

            return combineMap;
        }

        /// <summary>
        /// Contrast enhancement by gamma convert 
        /// </summary>
        /// <param name="data">Map to enhance</param>
        /// <param name="gamma">Gamma to use</param>
        internal static void EnhanceContrast(byte[] data, double gamma)
        {
            // Each value is divided by 255, raised to 1/gamma and scaled back, and Convert.ToByte
            // rounds to the nearest integer with ties to even. With gamma above 1, dark and middle
            // values rise: 64 becomes about 0.548 of full scale, stored as 140, while 0 and 255
            // stay put.
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(Math.Pow(data[i]/255.0f, 1/gamma)*255.0);
        }

        /// <summary>
        /// Gaussian filter convolution with 3*3 mask. 
        /// </summary>
        /// <param name="pInData">The data to blur</param>
        /// <param name="pOutData">Where to put the blurred data</param>
        /// <param name="width">The width of the map data</param>
        /// <param name="height">The height of the map data</param>
        internal static void Blurring(byte[] pInData, byte[] pOutData, int width, int height)
        {
            // Boundary filling
            var dBuf = new double[(width + 2)*(height + 2)];
            // Copies the map into a buffer with a one-cell border on every side, so the 3x3 kernel
            // can run at the map edges without bounds checks.
            for (int j = 1; j < height + 1; j++)
            {
                for (int i = 1; i < width + 1; i++)
                {
                    dBuf[j*(width + 2) + i] = pInData[(j - 1)*width + i - 1];
                }
            }

            // X axis
            for (int i = 0; i < width + 2; i++)
            {
                // Repeats the first and last map rows into the top and bottom border rows; the
                // border columns are still zero at this point and are filled next.
                dBuf[i] = dBuf[i + width + 2];
                dBuf[i + (height + 1)*(width + 2)] = dBuf[i + height*(width + 2)];
            }

            // Y axis
            for (int j = 0; j < height + 2; j++)
            {
                // Repeats the first and last columns into the side border columns; this pass also
                // covers the border rows just written, so each corner ends up with the value of
                // the nearest map corner.
                dBuf[j*(width + 2)] = dBuf[j*(width + 2) + 1];
                dBuf[(j + 1)*(width + 2) - 1] = dBuf[(j + 1)*(width + 2) - 2];
            }

            // Out max untill now
            byte maxValue = 0;
            byte outBuf = 0;

            for (int j = 1; j < height + 1; j++)
            {
                for (int i = 1; i < width + 1; i++)
                {
                    // Weights 1-2-1, 2-4-2, 1-2-1 sum to 16, so dividing by 16 leaves a flat area
                    // unchanged. A lone pixel of 160 among zeros gives 40 at the centre, 20 at its
                    // four direct neighbours and 10 at the diagonals; the cast truncates.
                    double d1 = dBuf[(j - 1)*(width + 2) + i - 1];
                    double d2 = dBuf[(j - 1)*(width + 2) + i]*2.0;
                    double d3 = dBuf[(j - 1)*(width + 2) + i + 1];

                    double d4 = dBuf[j*(width + 2) + i - 1]*2.0;
                    double d5 = dBuf[j*(width + 2) + i]*4.00;
                    double d6 = dBuf[j*(width + 2) + i + 1]*2.00;

                    double d7 = dBuf[(j + 1)*(width + 2) + i - 1];
                    double d8 = dBuf[(j + 1)*(width + 2) + i]*2.0;
                    double d9 = dBuf[(j + 1)*(width + 2) + i + 1];

                    outBuf = (byte) ((d1 + d2 + d3 + d4 + d5 + d6 + d7 + d8 + d9)/16);

                    // Writing the output here is harmless even when it is the input array, because
                    // every read comes from the padded copy.
                    pOutData[(j - 1)*width + i - 1] = outBuf;
                    maxValue = maxValue > outBuf ? maxValue : outBuf;
                }
            }

            // Normalize the result(0 -255)
            if (maxValue > 0)
            {
                // Stretches the values so the brightest becomes 255: in the lone-pixel example 40
                // becomes 255, 20 becomes 127 and 10 becomes 63. An all-zero result is left as it
                // is, which avoids dividing by zero.
                for (int i = 0; i < width*height; i++)
                    pOutData[i] = (byte) ((pOutData[i]/(double) maxValue)*255.0);
            }
        }

        /// <summary>
        /// Get threshold value that rejects (m_nThreRejectRate)% of the maximum value
        /// </summary>
        /// <param name="pData">Data to get a threshold from</param>
        /// <param name="xSize">The width of the data</param>
        /// <param name="ySize">The height of the data</param>
        /// <param name="m_nThreRejectRate">The rejection rate for throwing out data</param>
        /// <returns>The threshold to use</returns>
        internal static byte GetThreshold(byte[] pData, int xSize, int ySize, double m_nThreRejectRate)
        {
            // Counts how many of the xSize*ySize pixels take each value, and totals all pixel
            // values.
            var histgram = new int[256];
            byte threValue = 0;

            long sumvalue = 0;
            for (int i = 0; i < xSize*ySize; i++)
            {
                byte pixValue = pData[i];
                histgram[pixValue]++;
                sumvalue += pixValue;
            }

            int cumulativeSum = 0;

            for (int i = 0; i < histgram.Length; i++)
            {
                // The running sum is weighted by value, so the search finds where a given share of
                // the total brightness lies, not a share of the pixel count.
                cumulativeSum += histgram[i]*i;

                // Stops at the first value i where the running share exceeds the rate. If every
                // pixel is 0, sumvalue is 0, the ratio is NaN, this test never passes and the
                // threshold stays 0. Value 0 adds nothing to the sum, so with a positive rate i is
                // at least 1 here and i-1 cannot go below 0.
                if (( cumulativeSum/(double) sumvalue) > ( m_nThreRejectRate/100.0))
                {
                    // The left side is the running sum before bin i plus the sum after it, so this
                    // asks whether their midpoint lies above the target. If it does, i-1 is
                    // returned and bin i survives; otherwise i is returned and bin i is cleared
                    // too. Example: total 1000 and rate 10 give a target of 100; sums of 50 before
                    // and 130 after bin 80 have midpoint 90, so the threshold is 80.
                    if (( cumulativeSum + cumulativeSum - i*histgram[i]) > 2*(int) (( m_nThreRejectRate/100.0)*sumvalue))
                    {
                        threValue = (byte) (i - 1);
                    }
                    else
                    {
                        threValue = (byte) i;
                    }
                    break;
                }
            }
            return threValue;
        }

        /// <summary>
        /// Set threshold level.
        /// </summary>
        /// <param name="data">Map data to have threshold applied</param>
        /// <param name="value">value used for thredhold</param>
        /// <param name="binary">True: 0 or 255, False :0 and  data[r,c]</param>
        internal static void Threshold(byte[] data, byte value, bool binary)
        {
            // Values equal to the threshold are cleared as well, since the test is <=; with binary
            // set, every surviving pixel becomes 255, which the later steps expect.
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte) ((data[i] <= value) ? 0 : binary ? 255 : data[i]);
        }

        /// <summary>
        /// Remove a single pixel after thresholding
        /// </summary>
        /// <param name="pData">A map to remove data from</param>
        /// <param name="xSize">The width of the data</param>
        /// <param name="ySize">The height of the data</param>
        internal static void RemoveIsolatedPixel(byte[] pData, int xSize, int ySize)
        {
            // Clearing pixels during the scan cannot change later decisions: a pixel is cleared
            // only when all its neighbours are already zero, so no pixel that is still set had it
            // as a neighbour.
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j*xSize + i] != 0)
                    {
                        // ORs together each neighbour that lies inside the map, up to eight of
                        // them; the result is zero only when all of them are zero, whatever their
                        // values.
                        byte p = 0;
                        // upper
                        if (j > 0)
                        {
                            if (i < xSize - 1)
                                p = (byte) (p | pData[(j - 1)*xSize + (i + 1)]);

                            p = (byte) (p | pData[(j - 1)*xSize + i]);

                            if (i > 0)
                                p = (byte) (p | pData[(j - 1)*xSize + (i - 1)]);
                        }
                        // right or left
                        if (i < xSize - 1) p = (byte) (p | pData[j*xSize + (i + 1)]);
                        if (i > 0) p = (byte) (p | pData[j*xSize + (i - 1)]);

                        // lower
                        if (j < ySize - 1)
                        {
                            if (i < xSize - 1)
                                p = (byte) (p | pData[(j + 1)*xSize + (i + 1)]);

                            p = (byte) (p | pData[(j + 1)*xSize + i]);

                            if (i > 0)
                                p = (byte) (p | pData[(j + 1)*xSize + (i - 1)]);
                        }

                        // For example, a set pixel in a map corner whose three in-range neighbours
                        // are all zero is cleared, while one set diagonal neighbour is enough to
                        // keep it.
                        if (p == 0)
                        {
                            pData[j*xSize + i] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 8 directions fatten
        /// </summary>
        /// <param name="pData">Data to dilate</param>
        /// <param name="pOutData">Output for data</param>
        /// <param name="xSize">The width of the pData</param>
        /// <param name="ySize">The height of the pData</param>
        internal static void Dilate8(byte[] pData, byte[] pOutData, int xSize, int ySize)
        {
            // Every set input pixel turns itself and its in-range 8 neighbours to 255 in the
            // output: a lone pixel at (2,2) becomes the 3x3 block from (1,1) to (3,3), and one at
            // (0,0) becomes a 2x2 block. Nothing is ever cleared, so the output must start zeroed
            // and must not be the input array.
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j*xSize + i] != 0)
                    {
                        // upper
                        if (j > 0)
                        {
                            if (i < xSize - 1)
                                pOutData[(j - 1)*xSize + (i + 1)] = 255;
                            pOutData[(j - 1)*xSize + i] = 255;
                            if (i > 0)
                                pOutData[(j - 1)*xSize + (i - 1)] = 255;
                        }
                        // right or left
                        if (i < xSize - 1) pOutData[j*xSize + (i + 1)] = 255;
                        pOutData[j*xSize + i] = 255;
                        if (i > 0) pOutData[j*xSize + (i - 1)] = 255;

                        // lower
                        if (j < ySize - 1)
                        {
                            if (i < xSize - 1)
                                pOutData[(j + 1)*xSize + (i + 1)] = 255;
                            pOutData[(j + 1)*xSize + i] = 255;
                            if (i > 0)
                                pOutData[(j + 1)*xSize + (i - 1)] = 255;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Remove One Pixel hole regions(Not use 4 Neigbor,use 3/4 or 5/8... )
        /// </summary>
        /// <param name="pData">The data to remove the hole from</param>
        /// <param name="xSize">The width of the data</param>
        /// <param name="ySize">The height of the data</param>
        internal static void RemoveSinglePixelHole(byte[] pData, int xSize, int ySize)
        {
            // Fills a background pixel when every 4-neighbour inside the map is set, so an
            // interior hole needs 4 of 4, an edge hole 3 of 3 and a corner hole 2 of 2. A fill
            // cannot trigger another fill later in the scan, because the pixels to its right and
            // below were already set.
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j*xSize + i] == 0)
                    {
                        // Starting at 255 and ANDing keeps p nonzero only while each checked
                        // neighbour is nonzero; this holds for the 0/255 maps used here, whereas
                        // other byte values such as 1 and 2 AND to zero.
                        byte p = 255;
                        // upper, right, left and lower
                        if (j > 0) p &= pData[(j - 1)*xSize + i];
                        if (i < xSize - 1) p &= pData[j*xSize + (i + 1)];
                        if (i > 0) p &= pData[j*xSize + (i - 1)];
                        if (j < ySize - 1) p &= pData[(j + 1)*xSize + i];

                        if (p != 0)
                        {
                            pData[j*xSize + i] = 255;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Label coding standardalized from 1
        /// </summary>
        /// <param name="pData">Data that needs to be labled</param>
        /// <param name="xSize">The width of the data</param>
        /// <param name="ySize">The height of the data</param>
        /// <param name="option">If Connect8 or Connect4 should be used</param>
        internal static void RegionLabelling(byte[] pData, int xSize, int ySize, int option)
        {
            // pairs records provisional labels found touching each other; minusRegions later
            // groups them into disjoint sets, each set forming one region.
            var pairs = new List<KeyValuePair<int, int>>();
            var minusRegions = new List<Dictionary<int, object>>();

            // Labels start at 60 and go up by 10 for each new region. They are kept as ints until
            // the regions are joined, then numbered from 1 in the byte map.
            var labels = new int[pData.Length];
            int lastLabel = 50;
            int increment = 10; // increment of the label
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    if (pData[j*xSize + i] != 0)
                    {
                        // Row above and column to the left, clamped to 0 at the map edge; each
                        // read is also guarded by j > 0 or i > 0, so a clamped value is never
                        // treated as a real neighbour.
                        int y_up = (j > 0) ? (j - 1) : 0;
                        int x_left = (i > 0) ? (i - 1) : 0;
                        // x_right is only read when i < xSize - 1, so the out-of-row value xSize
                        // is never used as an index.
                        int x_right = (i < xSize - 1) ? (i + 1) : xSize;

                        // Check 4 Neigbors label
                        if (option == Connect4)
                        {
                            // Only the upper and left neighbours are checked, because in raster
                            // order those are the 4-neighbours already labelled.
                            var around = new int[2];
                            around[0] = (j > 0) ? labels[y_up*xSize + i] : 0; // upper
                            around[1] = (i > 0) ? labels[j*xSize + x_left] : 0; // left

                            var subRegions = new Dictionary<int, object>();
                            for (int k = 0; k < 2; k++)
                            {
                                // 0 is background; a set pixel above or to the left has been
                                // labelled already.
                                if (around[k] != 0)
                                {
                                    // When both neighbours are labelled, the left one wins because
                                    // it is checked last; a disagreement is not resolved here but
                                    // recorded as a pair below.
                                    labels[j*xSize + i] = around[k];
                                    if (!subRegions.ContainsKey(around[k]))
                                    {
                                        subRegions.Add(around[k], null);
                                    }
                                }
                            }

                            if (subRegions.Count == 0)
                            {
                                // A pixel with no labelled neighbour opens a new provisional
                                // label, 10 above the last one.
                                labels[j*xSize + i] = lastLabel += increment;
                            }
                            else if (subRegions.Count > 1)
                            {
                                // The k2 > k1 test records each unordered pair once, smaller label
                                // first. Example: in a U shape, row 0 has set pixels at columns 0
                                // and 2, labelled 60 and 70; on row 1 the pixel at column 2 sees
                                // 70 above and 60 to the left, takes 60, and the pair (60, 70) is
                                // stored.
                                foreach (int k1 in subRegions.Keys)
                                {
                                    foreach (int k2 in subRegions.Keys)
                                    {
                                        if (k2 > k1)
                                        {
                                            pairs.Add(new KeyValuePair<int, int>(k1, k2));
                                        }
                                    }
                                }
                            }
                        }
                        else if (option == Connect8)
                        {
                            // Check 8 Neigbors label
                            var around = new int[4];
                            // With 8-connectivity the neighbours already visited are up, up-left,
                            // left and up-right, so up to four different labels can meet and every
                            // pair among them is recorded.
                            around[0] = (j > 0) ? labels[y_up*xSize + i] : 0; //upper
                            around[1] = (j > 0) && (i > 0) ? labels[y_up*xSize + x_left] : 0; // left-upper
                            around[2] = (i > 0) ? labels[j*xSize + x_left] : 0; // left

                            around[3] = (j > 0) && (i < xSize - 1) ? labels[y_up*xSize + x_right] : 0; // righr-upper

                            var subRegions = new Dictionary<int, object>();
                            for (int k = 0; k < 4; k++)
                            {
                                if (around[k] != 0)
                                {
                                    labels[j*xSize + i] = around[k];
                                    if (!subRegions.ContainsKey(around[k]))
                                    {
                                        subRegions.Add(around[k], null);
                                    }
                                }
                            }

                            if (subRegions.Count == 0)
                            {
                                labels[j*xSize + i] = lastLabel += increment;
                            }
                            else if (subRegions.Count > 1)
                            {
                                foreach (int k1 in subRegions.Keys)
                                {
                                    foreach (int k2 in subRegions.Keys)
                                    {
                                        if (k2 > k1)
                                        {
                                            pairs.Add(new KeyValuePair<int, int>(k1, k2));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Relabelling
            foreach (var kv in pairs)
            {
                // Union step: find the equivalence sets that already hold each label of the pair.
                int labelCandid1 = kv.Key;
                int labelCandid2 = kv.Value;

                var regionIDS1 = new List<int>();
                var regionIDS2 = new List<int>();


                for (byte r = 0; r < minusRegions.Count; r++)
                {
                    Dictionary<int, object> subregion = minusRegions[r];

                    if (subregion.ContainsKey(labelCandid1))
                    {
                        regionIDS1.Add(r);
                    }
                    if (subregion.ContainsKey(labelCandid2))
                    {
                        regionIDS2.Add(r);
                    }
                }


                // Neither label belongs to a set yet, so the pair starts a new one; the U-shape
                // pair (60, 70) takes this path and yields the set {60, 70}.
                if (regionIDS1.Count == 0 && regionIDS2.Count == 0)
                {
                    var d = new Dictionary<int, object>();
                    d.Add(labelCandid1, null);
                    d.Add(labelCandid2, null);
                    minusRegions.Add(d);
                }
                else if (regionIDS1.Count != 0 && regionIDS2.Count == 0)
                {
                    // Only one label is already in a set, so the other joins that set; the
                    // ContainsKey checks matter because Dictionary.Add throws on a duplicate key.
                    Dictionary<int, object> d = minusRegions[regionIDS1[0]];
                    if (!d.ContainsKey(labelCandid1))
                    {
                        d.Add(labelCandid1, null);
                    }
                    if (!d.ContainsKey(labelCandid2))
                    {
                        d.Add(labelCandid2, null);
                    }
                }
                else if (regionIDS1.Count == 0 && regionIDS2.Count != 0)
                {
                    Dictionary<int, object> sub = minusRegions[regionIDS2[0]];
                    if (!sub.ContainsKey(labelCandid1))
                    {
                        sub.Add(labelCandid1, null);
                    }
                    if (!sub.ContainsKey(labelCandid2))
                    {
                        sub.Add(labelCandid2, null);
                    }
                }
                else if ((regionIDS1.Count > 0) && (regionIDS2.Count > 0) && (regionIDS1[0] != regionIDS2[0]))
                {
                    // The labels sit in different sets, so s2 is merged into s1 and removed,
                    // keeping the sets disjoint; a pair whose labels already share a set changes
                    // nothing.
                    Dictionary<int, object> s1 = minusRegions[regionIDS1[0]];
                    Dictionary<int, object> s2 = minusRegions[regionIDS2[0]];

                    foreach (int k in s2.Keys)
                    {
                        if (!s1.ContainsKey(k))
                        {
                            s1.Add(k, null);
                        }
                    }
                    minusRegions.Remove(s2);
                }
            }


            // Relabel with minus labelvalue
            while (minusRegions.Count > 0)
            {
                // Each set is applied by rewriting every pixel whose label it holds to the set's
                // smallest label; sets are taken from the end of the list and removed once
                // applied. In the U example both arms become 60.
                Dictionary<int, object> s = minusRegions[minusRegions.Count - 1];

                var keys = new List<int>();
                foreach (int k in s.Keys)
                {
                    keys.Add(k);
                }
                keys.Sort();

                for (int y = 0; y < ySize; y++)
                {
                    for (int x = 0; x < xSize; x++)
                    {
                        int idx = labels[y*xSize + x];
                        if (s.ContainsKey(idx))
                        {
                            labels[y*xSize + x] = keys[0];
                        }
                    }
                }
                minusRegions.RemoveAt(minusRegions.Count - 1);
            }

            // Each region's label is numbered from 1, in order of first appearance.
            var regionLabels = new Dictionary<int, byte>();
            // Maps the surviving provisional labels to 1, 2, 3 in the order their regions are
            // first met in the scan and writes them over pData; background pixels keep 0. The U
            // example therefore ends as label 1.
            for (int n = 0; n < labels.Length; n++)
            {
                if (labels[n] != 0)
                {
                    if (!regionLabels.ContainsKey(labels[n]))
                    {
                        regionLabels.Add(labels[n], (byte) (regionLabels.Count + 1));
                    }
                    pData[n] = regionLabels[labels[n]];
                }
            }
        }

        /// <summary>
        /// Contour detect by tracing algorithm
        /// </summary>
        /// <param name="pData">Labeled map</param>
        /// <param name="pOut">Boundary map that has had the boundary traced</param>
        /// <param name="xSize">The width of the map</param>
        /// <param name="ySize">The height of the map</param>
        /// <param name="option">If Connect8 or Connect4 should be used</param>
        internal static List<List<Point>> BorderTracing(byte[] pData, byte[] pOut, int xSize, int ySize, int option)
        {
            // contour is reused for every trace and copied into a new list before being stored, so
            // later Clear calls do not empty outlines already returned.
            var contour = new List<Point>();
            var points = new List<List<Point>>();

            // Labels whose first contour has been traced; later pixels of such a label can only
            // start a new trace from an unmarked pixel next to background.
            var checkedLabel = new List<int>(); // Value that has already be checked
            int boundaryLabel = 0; // Extracting label 

            var start = new Point(0, 0); // tracing object boundaries
            var next = new Point(0, 0); // tracing next point

            // Direction values follow the Connect8 neighbour numbering below: 0 right, 2 up, 4
            // left, 6 down, with odd values for diagonals. The initial 7 makes the first search
            // start at index 5, down-left.
            int direction = (option == Connect4) ? 3 : 7;

            // Scan the all labeled map data. 
            // This routine assume that the contour is only outer-contour of candidates.
            for (int j = 0; j < ySize; j++)
            {
                for (int i = 0; i < xSize; i++)
                {
                    // Contour starting point has not be found
                    byte label = pData[j*xSize + i];
                    if (label != 0)
                    {
                        // The first pixel of a label met in raster order has no pixel of that
                        // label above it, so it lies on the region's outer contour and tracing can
                        // start there.
                        if (!checkedLabel.Contains(label))
                        {
                            next = new Point(i, j);
                            start = next;
                            contour.Clear();
                            contour.Add(start);
                            boundaryLabel = label;

                            direction = (option == Connect4) ? 3 : 7;
                        }
                        else
                        {
                            // Pixels already on a stored contour are skipped.
                            if (pOut[j*xSize + i] != 0) continue;
                            // Search a starting point(non-labeled pixels) around the extracting contour 

                            var around = new byte[4];
                            // Outside the map reads as 0xff rather than background, so the map
                            // edge alone never starts a new trace; only a real 0 neighbour does.
                            around[0] = (i < xSize - 1) ? pData[j*xSize + i + 1] : (byte) 0xff; // right
                            around[1] = (j > 0) ? pData[(j - 1)*xSize + i] : (byte) 0xff; // upper
                            around[2] = (i > 0) ? pData[j*xSize + i - 1] : (byte) 0xff; // left
                            around[3] = (j < ySize - 1) ? pData[(j + 1)*xSize + i] : (byte) 0xff; // botom


                            bool found = false;
                            for (int k = 0; k < 4; k++)
                            {
                                if (around[k] == 0)
                                {
                                    found = true;

                                    // The direction set here is the background side turned a
                                    // quarter turn counter-clockwise: background to the right
                                    // gives 2 (up), above gives 4 (left), to the left gives 6
                                    // (down) and below gives 0 (right).
                                    switch (k)
                                    {
                                        case 0:
                                            direction = 2; // right
                                            break;
                                        case 1:
                                            direction = 4; // upper
                                            break;
                                        case 2:
                                            direction = 6; // left
                                            break;
                                        case 3:
                                            direction = 0; // botom
                                            break;
                                    }

                                    next = new Point(i, j);
                                    start = next;
                                    contour.Clear();
                                    contour.Add(start);
                                    boundaryLabel = label;
                                    break;
                                }
                            }

                            // A pixel of a traced label with no background 4-neighbour is inside
                            // the region and needs no trace.
                            if (!found) continue;
                        }

                        // Becomes true when the current pixel has no neighbour carrying the label,
                        // which ends the trace.
                        bool edge = false;

                        // Contour detection of the object region  
                        do
                        {
                            // start is the pixel being examined and next the one found from it.
                            // Since && binds tighter than ||, the loop runs while fewer than 3
                            // points exist or while next differs from the first point and start
                            // differs from the second; it stops on returning to the beginning or
                            // when no neighbour with the label exists.
                            start = next;

                            int idx = (int) start.X;
                            int idy = (int) start.Y;

                            // Clamped neighbour coordinates; each is read only when the matching
                            // bounds test below holds, so clamped values never count as real
                            // neighbours.
                            int xminus = (idx > 0) ? idx - 1 : 0;
                            int yminus = (idy > 0) ? idy - 1 : 0;

                            int xplus = (idx < xSize - 1) ? idx + 1 : xSize;
                            int yplus = (idy < ySize - 1) ? idy + 1 : ySize;

                            if (option == Connect4)
                            {
                                // Pixel Value
                                //   1
                                // 2 S 0
                                //   3  
                                var around = new byte[4];
                                // Outside the map reads as 0 here, unlike in the start search, so
                                // the trace never steps off the grid.
                                around[0] = (idx < xSize - 1) ? pData[idy*xSize + xplus] : (byte) 0; // right
                                around[1] = (idy > 0) ? pData[yminus*xSize + idx] : (byte) 0; // upper
                                around[2] = (idx > 0) ? pData[idy*xSize + xminus] : (byte) 0; // left
                                around[3] = (idy < ySize - 1) ? pData[yplus*xSize + idx] : (byte) 0; // botom

                                bool found = false;
                                // The counter-clockwise search begins one quarter turn clockwise
                                // of the last move, which keeps the tracer against the region's
                                // edge.
                                int index = (direction + 3)%4; // Search start from turning right-hand
                                for (int k = 0; k < 4; k++)
                                {
                                    index = index%4;
                                    if (around[index] == boundaryLabel)
                                    {
                                        found = true;
                                        switch (index)
                                        {
                                            case 0:
                                                contour.Add(new Point(xplus, idy));
                                                break;
                                            case 1:
                                                contour.Add(new Point(idx, yminus));
                                                break;
                                            case 2:
                                                contour.Add(new Point(xminus, idy));
                                                break;
                                            case 3:
                                                contour.Add(new Point(idx, yplus));
                                                break;
                                        }
                                        next = contour[contour.Count - 1];
                                        direction = index;
                                        break;
                                    }
                                    index++;
                                }
                                if (!found) edge = true;
                            }
                            else if (option == Connect8)
                            {
                                //   3 2 1
                                //   4 S 0
                                //   5 6 7
                                var around = new byte[8];
                                // Neighbours are numbered counter-clockwise from the right as
                                // drawn above, with y growing downward, so index 2 is the row
                                // above.
                                around[0] = (idx < xSize - 1) ? pData[idy*xSize + xplus] : (byte) 0;
                                around[1] = (idx < xSize - 1 && idy > 0) ? pData[yminus*xSize + xplus] : (byte) 0;
                                around[2] = (idy > 0) ? pData[yminus*xSize + idx] : (byte) 0;
                                around[3] = (idx > 0 && idy > 0) ? pData[yminus*xSize + xminus] : (byte) 0;
                                around[4] = (idx > 0) ? pData[idy*xSize + xminus] : (byte) 0;
                                around[5] = (idx > 0 && idy < ySize - 1) ? pData[yplus*xSize + xminus] : (byte) 0;
                                around[6] = (idy < ySize - 1) ? pData[yplus*xSize + idx] : (byte) 0;
                                around[7] = (idx < xSize - 1 && idy < ySize - 1) ? pData[yplus*xSize + xplus] : (byte) 0;

                                // Search start from turning right-hand
                                int index = (direction%2 != 0) ? (direction + 6)%8 : (direction + 7)%8;

                                bool found = false;
                                // Scans up to all eight neighbours counter-clockwise, takes the
                                // first one carrying the traced label, appends it and makes its
                                // index the new direction.
                                for (int k = 0; k < 8; k++)
                                {
                                    index = index%8;
                                    if (around[index] == boundaryLabel)
                                    {
                                        found = true;
                                        switch (index)
                                        {
                                            case 0:
                                                contour.Add(new Point(xplus, idy));
                                                break;
                                            case 1:
                                                contour.Add(new Point(xplus, yminus));
                                                break;
                                            case 2:
                                                contour.Add(new Point(idx, yminus));
                                                break;
                                            case 3:
                                                contour.Add(new Point(xminus, yminus));
                                                break;
                                            case 4:
                                                contour.Add(new Point(xminus, idy));
                                                break;
                                            case 5:
                                                contour.Add(new Point(xminus, yplus));
                                                break;
                                            case 6:
                                                contour.Add(new Point(idx, yplus));
                                                break;
                                            case 7:
                                                contour.Add(new Point(xplus, yplus));
                                                break;
                                        }
                                        next = contour[contour.Count - 1];
                                        direction = index;
                                        break;
                                    }
                                    index++;
                                }
                                if (!found) edge = true;
                            }
                        } while (!edge && (contour.Count < 3 || next != contour[0] && start != contour[1]));

                        // Drops the last appended point, which on a closed trace repeats the
                        // starting point; a copy is stored so the reused contour list can be
                        // cleared for the next object.
                        contour.RemoveAt(contour.Count - 1);

                        var trace = new List<Point>();
                        trace.AddRange(contour);

                        points.Add(trace);

                        // boundary marker
                        for (int k = 0; k < contour.Count; k++)
                        {
                            int x = (int) contour[k].X;
                            int y = (int) contour[k].Y;
                            // Marking contour pixels lets later scan positions of the same label
                            // skip them, so a stored outline is not traced again from another of
                            // its pixels.
                            pOut[y*xSize + x] = 255;
                        }

                        // Add Checked Label
                        checkedLabel.Add(boundaryLabel);

                        next = new Point(0, 0);
                    }
                }
            }


            // One point list for each trace, in the order the traces were started during the
            // raster scan.
            return points;
        }
    }
}
