/*
 * Wraps a WPF Point so each assignment to ThePoint raises PropertyChanged for data-bound views.
 */
using System;
using System.ComponentModel;
using System.Windows;


namespace DorlaTia.BlackfinCore
{
    // A single point, held in the point lists used within the application.
    public class BlackfinPoint : INotifyPropertyChanged
    {
        private Point thePoint;

        public Point ThePoint 
        {
            get
            {
                return thePoint;
            }
            set
            {
                // Point is a struct, so only assigning a whole Point reaches here; notification
                // fires even if the value is unchanged.
                thePoint = value;
                NotifyPropertyChanged("ThePoint");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            if( PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
