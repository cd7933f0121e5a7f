/*
 * Exposes one unit's field-of-view and mounting data for UI binding by reading it live from a
 * shared CommsObjectState. The constructor attaches to the model's warm-up callback so that the
 * diagnostics stream is switched off when warm-up ends, and IsWarmingUp is re-announced after each
 * update. It also refreshes every property when a counter-settings update event arrives. Most
 * properties pass straight through to the model or its WorldInfo, while LensAngle maps the lens
 * type and FOVMinCoverage is computed from height and lens. The setters discard their values, so
 * changes must be made on the model itself.
 */
using System;
using DorlaTia.BlackfinCore;
using JaldeRix;
using VelriBex;
using CommsModel;

namespace EVRONO
{
    public class FOVViewModel : ViewModelBase, IFOV
    {
        /// <summary>
        /// The only state this class holds; getters read it on each access, so a property change
        /// notification is what makes bindings pick up new model values.
        /// </summary>
        private readonly CommsModel.CommsObjectState commsObjectState;

        internal FOVViewModel(CommsObjectState cos)
        {
            commsObjectState = cos;
            // Plain assignment replaces any handler already set on the model, so only the view
            // model constructed last gets the warm-up callback for this CommsObjectState.
            commsObjectState.WarmupStatusUpdated = () =>
                {
                    // The diagnostics stream is only needed while the unit warms up. It is turned
                    // off once warm-up ends or the unit stops reporting it.
                    if (cos.InWarmup == VirtualBlackfin.WarmupState.WARMED_UP ||
                        cos.InWarmup == VirtualBlackfin.WarmupState.NOT_PRESENT)
                    {
                        TurnOffWarmupStream();
                    }

                    NotifyPropertyChanged("IsWarmingUp");
                };

            // The handler captures this instance, so the view model stays subscribed for as long
            // as the event manager holds the handler.
            PritaraEventManager.GetInstance().HandleEvent<CounterSettingsUpdateEvent>((payload) =>
            {
                // A null property name follows the PropertyChanged convention for "all properties
                // changed", since counter settings can affect several values at once.
                NotifyPropertyChanged(null);
            });

            NotifyPropertyChanged(null);
        }

        public int CommunicationsID
        {
            get
            {
                return commsObjectState.CanID;
            }
            set
            {
            }
        }

        public int FOVMaxCoverage
        {
            get
            {
                // Maximum and typical coverage come ready-made from WorldInfo; only the minimum is
                // computed locally.
                return commsObjectState.WorldInfo.MaxCoverage;
            }
            set
            {
            }
        }

        public int FOVMinCoverage
        {
            // Derived on every read from the current height and lens, so it changes whenever
            // either of those changes on the model.
            get { return CalculateMinCoverage(commsObjectState); }
            set
            {
            }
        }

        public int FOVTypicalCoverage
        {
            get
            {
                return commsObjectState.WorldInfo.TypicalCoverage;
            }
            set
            {
            }
        }

        /// <summary>
        /// True only while the unit reports that it is warming up; an unknown state counts as not
        /// warming up, to match the stream handling above.
        /// </summary>
        public bool IsWarmingUp
        {
            get
            {
                if (commsObjectState.InWarmup == VirtualBlackfin.WarmupState.WARMING_UP)
                { 
                    return true;
                }

                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Lens types outside the five known angles map to NotSupported.
        /// </summary>
        public LensAngle LensAngle
        {
            get
            {
                switch (commsObjectState.Lens)
                {
                    case LensType.TRK_LENS_20:
                        return LensAngle.Degrees20;
                    case LensType.TRK_LENS_40:
                        return LensAngle.Degrees40;
                    case LensType.TRK_LENS_50:
                        return LensAngle.Degrees50;
                    case LensType.TRK_LENS_60:
                        return LensAngle.Degrees60;
                    case LensType.TRK_LENS_90:
                        return LensAngle.Degrees90;
                    default:
                        return LensAngle.NotSupported;
                }
            }
            set
            {
            }
        }

        public int MountingHeight
        {
            get
            {
                return commsObjectState.Height;
            }
            set
            {
            }
        }

        public int XPosition
        {
            get
            {
                return commsObjectState.X;
            }
            set
            {
            }
        }

        public int YPosition
        {
            get
            {
                return commsObjectState.Y;
            }
            set
            {
            }
        }

        public bool IsMaster
        {
            get
            {
                return commsObjectState.WorldInfo.Master;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gives other code in the assembly the same CommsObjectState instance this view model
        /// reads from.
        /// </summary>
        internal CommsObjectState Model
        {
            get
            {
                return commsObjectState;
            } 
        }

        /// <summary>
        /// Turns on the diagnostics stream that reports the warm-up state.
        /// </summary>
        internal void TurnOnWarmupStream()
        {
            commsObjectState.CoreVbf.ToggleStream(Commands.DIAGNOSTICS, true);
        }

        /// <summary>
        /// Called from the warm-up callback once the state is WARMED_UP or NOT_PRESENT; passes
        /// false for the same DIAGNOSTICS stream that TurnOnWarmupStream enables.
        /// </summary>
        internal void TurnOffWarmupStream()
        {
            commsObjectState.CoreVbf.ToggleStream(Commands.DIAGNOSTICS, false);
        }

        /// <summary>
        /// Returns half of a lens-specific linear function of height, rounded by Convert.ToInt32 to
        /// the nearest integer with ties going to the even value; for example TRK_LENS_60 at height
        /// 300 gives (293.708 - 36.911) * 0.5 = 128.4, which becomes 128.
        /// </summary>
        private static int CalculateMinCoverage(CommsObjectState cos)
        {
            int height = cos.Height;
            switch (cos.Lens)
            {
                case LensType.TRK_LENS_20:
                    return Convert.ToInt32(((.288903548304638 * height) - 13.7123940571479) * 0.5);
                case LensType.TRK_LENS_40:
                    return Convert.ToInt32(((.621520483630245 * height) - 32.3717471264623) * 0.5);
                case LensType.TRK_LENS_50:
                    return Convert.ToInt32(((.800458785755749 * height) - 38.844499661278) * 0.5);
                case LensType.TRK_LENS_60:
                    return Convert.ToInt32(((.979027823 * height) - 36.9109627) * 0.5);
                case LensType.TRK_LENS_90:
                    return Convert.ToInt32(((1.956569 * height) - 95.413) * 0.5);
                default:
                    // Any lens not in the five known types falls back to a fixed 300.
                    return 300;
            }
        }
    }
}
