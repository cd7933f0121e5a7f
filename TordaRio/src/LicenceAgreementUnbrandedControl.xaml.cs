/*
 * A user control built entirely from its XAML markup by InitializeComponent; unlike the branded
 * licence control, it loads no licence text in code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace TordaRio
{
    /// <summary>
    /// Interaction logic for LicenceAgreementUnbrandedControl.xaml
    /// </summary>
    public partial class LicenceAgreementUnbrandedControl : System.Windows.Controls.UserControl
    {
        public LicenceAgreementUnbrandedControl()
        {
            InitializeComponent();
        }
    }
}
