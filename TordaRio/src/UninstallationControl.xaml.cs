/*
 * A user control built entirely from its XAML markup by InitializeComponent in the constructor,
 * with no further logic in its code-behind.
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
    /// Interaction logic for UninstallationControl.xaml
    /// </summary>
    public partial class UninstallationControl : System.Windows.Controls.UserControl
    {
        public UninstallationControl()
        {
            InitializeComponent();
        }
    }
}
