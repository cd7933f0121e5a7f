/*
 * Fills the licence box with RTF text from an embedded resource of this assembly, loading it once
 * while the control is built.
 */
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
    public partial class LicenceAgreementControl : System.Windows.Controls.UserControl
    {
        public LicenceAgreementControl()
        {
            InitializeComponent();
            // InitializeComponent must run first, because it creates the licence element filled
            // here.
            LoadLicenceText();
        }

        private void LoadLicenceText()
        {
            // The range spans the whole document, so loading replaces its content rather than
            // appending.
            TextRange range = new TextRange(licence.Document.ContentStart, licence.Document.ContentEnd);
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TordaRio.licence.rtf"))
            {
                range.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
