/*
 * A RadioButton with two extra bindable values for its template: Degrees, a string defaulting to
 * "60", and IsMaster, defaulting to false. The static and instance constructors both set the
 * default style key to UnitControl, so its look comes from a style keyed to this type instead of
 * RadioButton's. As a RadioButton, its instances in one group deselect each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EVRONO
{
    public class UnitControl : RadioButton
    {
        public static readonly DependencyProperty DegreesProperty = DependencyProperty.Register("Degrees", typeof(String), typeof(UnitControl), new PropertyMetadata("60"));
        public static readonly DependencyProperty IsMasterProperty = DependencyProperty.Register("IsMaster", typeof(Boolean), typeof(UnitControl), new PropertyMetadata(false));

        static UnitControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UnitControl), new FrameworkPropertyMetadata(typeof(UnitControl)));
        }

        public UnitControl()
        {
            DefaultStyleKey = typeof(UnitControl);
        }

        public String Degrees
        {
            get
            {
                return (String)GetValue(DegreesProperty);
            }

            set
            {
                SetValue(DegreesProperty, value);
            }
        }

        public Boolean IsMaster
        {
            get
            {
                return (Boolean)GetValue(IsMasterProperty);
            }

            set
            {
                SetValue(IsMasterProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
