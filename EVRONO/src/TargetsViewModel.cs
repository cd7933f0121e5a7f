/*
 * Exposes one unit's target collection and a Streaming switch that turns the unit's RETRACKER_TGT
 * stream on or off through its CoreVbf. Switching off also empties Targets, so no old targets
 * remain listed while the stream is stopped.
 */
using System.Windows;

using VelriBex;
using JaldeRix.Commands;

using DorlaTia.BlackfinCore;
using CommsModel;

namespace EVRONO
{
    public sealed class TargetsViewModel : ViewModelBase
    {
        private readonly CommsObjectState cos;
        private bool streaming;

        internal TargetsViewModel(CommsObjectState cos)
        {
            this.cos = cos;
            streaming = false;
        }

        public System.Collections.ObjectModel.ObservableCollection<SimpleTarget> Targets
        {
            get { return cos.Targets; }
        }

        public bool Streaming
        {
            get
            {
                return streaming;
            }
            set
            {
                // The field is set before the stream is toggled, and the toggle runs on every set,
                // even when the value has not changed.
                streaming = value;

                if (streaming == true)
                {
                    cos.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, true);
                }
                else
                {
                    cos.CoreVbf.ToggleStream(Commands.RETRACKER_TGT, false);
                    Targets.Clear();
                }
            }
        }

    }
}
