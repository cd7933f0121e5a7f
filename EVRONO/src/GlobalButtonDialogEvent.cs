/*
 * Describes a two-button dialog: a title and a message, plus for each button a command, caption,
 * visibility and default/cancel flags, along with a content margin and a size. The constructor
 * presets a modal 325 by 200 dialog, so senders set only the values that differ.
 */
using System.Windows;
using System.Windows.Input;
using VelriBex;

namespace EVRONO
{
    internal sealed class GlobalButtonDialogEvent : IPritaraEvent
    {
        public GlobalButtonDialogEvent()
        {
            Width = 325;
            Height = 200;
            ShowModal = true;
        }
        internal bool Show { get; set; }
        internal bool ShowModal { get; set; }
        internal string Title { get; set; }
        internal string Message { get; set; }
        internal ICommand LeftButtonCommand { get; set; }
        internal string LeftButtonText { get; set; }
        /// <summary>
        /// Left unset, a button's Visibility is Visible, since that is the enum's zero value, and
        /// ContentMargin is a zero Thickness.
        /// </summary>
        internal Visibility LeftButtonVisibility { get; set; }
        internal bool LeftButtonIsDefault { get; set; }
        internal bool LeftButtonIsCancel { get; set; }
        internal ICommand RightButtonCommand { get; set; }
        internal string RightButtonText { get; set; }
        internal Visibility RightButtonVisibility { get; set; }
        internal bool RightButtonIsDefault { get; set; }
        internal bool RightButtonIsCancel { get; set; }
        internal Thickness ContentMargin { get; set; }
        internal int Width { get; set; }
        internal int Height { get; set; }
    }
}
