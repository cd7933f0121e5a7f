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
    public class UninstallationControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public UninstallationControl()
        {
            InitializeComponent();
        }

        #region InitializeComponent
        private bool _contentLoaded;

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded) { return; }

            _contentLoaded = true;
            Uri resourceLocater = new Uri("/TordaRio;component/uninstallationcontrol.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "After InitializeComponent is called this method will not be acessable."), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The method is Auto-generated"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily"), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }
        #endregion
    }
}
