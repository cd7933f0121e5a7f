/*
 * Result payload that adds a list of flash entries, starting empty, to the standard task result
 * fields.
 */
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace CommsModel
{
   class FlashTableCommsTaskResultPayload : StandardCommsTaskResultPayload
   {
      internal FlashTableCommsTaskResultPayload()
      {
         Entries = new List<BlackfinFlashEntry>();
      }
      internal List<BlackfinFlashEntry> Entries { get; set; }
   }
}
