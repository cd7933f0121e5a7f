/*
 * Holds one device's video crop rectangle as two corner points and converts it to and from a
 * single flash entry of four short values under key 12290. Parsing requires that key to be present
 * exactly once and replaces both corners. Creating entries writes the current corners back in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeopleCounterModel;
using DorlaTia.BlackfinCore;
using System.Windows;

namespace UniversalModel
{
    /// <summary>
    /// Contains all flash settings related to video cropping for a single blackfin
    /// </summary>
    sealed class VideoCroppingSettings
    {
        internal VideoCroppingSettings()
        {
            requiredFlashSettings.Add( (ushort)12290 );

            SetDefaultValues();
        }

        internal Point TopLeft { get; set; }
        internal Point BottomRight { get; set; }

        // initializes all values to defaults
        internal void SetDefaultValues()
        {
            TopLeft = new Point(0, 0);
            // Defaults cover the rectangle from (0,0) to (1600,1200), and the constructor applies
            // them, so a new instance is usable before any parse.
            BottomRight = new Point(1600, 1200);
        }

        internal void ParseFlashSettings(IEnumerable<BlackfinFlashEntry> flashEntries)
        {
            if (flashEntries == null) throw new ArgumentException("value can not be null", "flashEntries");

            // check for missing flash settings
            if (flashEntries.SelectMany(entry => requiredFlashSettings, (entry, required) => new { entry = entry, required = required })
                            .Where(c => c.entry.KeyID == c.required)
                            .Select(c => c.entry).Count() != requiredFlashSettings.Count)
            {
                // Reached when the number of entries whose KeyID matches a required ID differs
                // from the required count. With one required key, both a missing key and a
                // duplicated one throw.
                throw new InvalidOperationException("Required flash entries are not present");
            }

            // Values are read as X and Y of the top-left corner, then X and Y of the bottom-right;
            // fewer than four values makes the list indexer throw.
            List<Int16> rectValues = FlashEntryHelpers.getShortList(FlashEntryHelpers.FindFlashEntry(flashEntries, 12290));

            TopLeft = new Point(rectValues[0], rectValues[1]);
            BottomRight = new Point(rectValues[2], rectValues[3]);
        }

        internal IEnumerable<BlackfinFlashEntry> CreateFlashEntries()
        {
            List<Int16> rectValues = new List<Int16>();

            // Point coordinates are doubles, so these casts drop any fractional part.
            rectValues.Add((Int16)TopLeft.X);
            rectValues.Add((Int16)TopLeft.Y);
            rectValues.Add((Int16)BottomRight.X);
            rectValues.Add((Int16)BottomRight.Y);

            BlackfinFlashEntry rectEntry = FlashEntryCreation.CreateShortArrayFlashEntry((ushort)12290, rectValues.ToArray());

            return new List<BlackfinFlashEntry> { rectEntry };
        }

        private readonly List<ushort> requiredFlashSettings = new List<ushort>();
    }
}
