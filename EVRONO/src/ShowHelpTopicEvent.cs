/*
 * Names a help topic by TopicID and gives an optional action for when the dialog closes. The
 * constructor defaults ShowGlobalModalOnClose to true.
 */
using System;
using VelriBex;

namespace EVRONO
{
    public class ShowHelpTopicEvent : IPritaraEvent
    {
        public ShowHelpTopicEvent()
        {
             ShowGlobalModalOnClose = true;
        }

        public String TopicID { get; set; }
        public bool ShowGlobalModalOnClose { get; set; }

        public Action DialogClosedAction { get; set; }
    }
}
