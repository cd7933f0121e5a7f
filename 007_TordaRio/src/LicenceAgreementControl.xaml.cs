using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace TordaRio
{
    /// <summary>
    /// Interaction logic for LicenceAgreementControl.xaml
    /// </summary>
    public class LicenceAgreementControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        public LicenceAgreementControl()
        {
            InitializeComponent();
            LoadLicenceText();
        }

        private void LoadLicenceText()
        {
            TextRange range = new TextRange(licence.Document.ContentStart, licence.Document.ContentEnd);
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TordaRio.licence.rtf"))
            {
                range.Load(stream, DataFormats.Rtf);
            }
        }

        #region InitializeComponent
        private bool _contentLoaded;

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/TordaRio;component/licenceagreementcontrol.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "After InitializeComponent is called this method will not be acessable."), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "The method is Auto-generated"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily"), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never), System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.licence = ((System.Windows.Controls.RichTextBox)(target));
                    return;
            }
            this._contentLoaded = true;
        }
        #endregion

        // For Code Analysis tool to handle field correctly
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        internal RichTextBox licence;
    }
}
