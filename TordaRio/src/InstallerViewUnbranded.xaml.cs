/*
 * Hosts the unbranded installer window and mirrors the branded one: it binds the shared view
 * model, closes the engine's splash screen on load and shuts the dispatcher down on close. Run
 * shows the window and blocks in a dispatcher loop until that shutdown ends it. A left-button
 * press that reaches the window's handler drags the window. A message hook is attached once the
 * native window source exists; it returns zero for every message and leaves handled untouched.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;

namespace TordaRio
{
    /// <summary>
    /// Interaction logic for InstallerViewUnbranded.xaml
    /// </summary>
    public partial class InstallerViewUnbranded : Window
    {
        public InstallerViewUnbranded(InstallerViewModel viewModel)
        {
            DataContext = viewModel;

            Loaded += (sender, e) => { SetupToolBootstrapper.Model.Engine.CloseSplashScreen(); };

            Closed += delegate { Dispatcher.InvokeShutdown(); };

            InitializeComponent();
            ResizeInit();
        }

        public void ResizeInit()
        {
            // The native handle exists only after SourceInitialized, which is why the hook is
            // attached from that event handler.
            this.SourceInitialized += new EventHandler(InitializeWindowSource);
        }

        public void Run()
        {
            Show();

            // Create and run dispatch loop.
            System.Windows.Threading.Dispatcher.Run();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            try
            {
                if (e == null) { throw new ArgumentNullException("e"); }

                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // DragMove requires the left button to be held and throws
                    // InvalidOperationException otherwise.
                    DragMove();
                }
            }
            catch (ArgumentNullException) { }

        }

        private HwndSource hwndSource;
        private const Int32 WMSYSCOMMAND = 0x0112;

        private void InitializeWindowSource(object sender, EventArgs e)
        {
            hwndSource = PresentationSource.FromVisual(sender as Visual) as HwndSource;
            hwndSource.AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Inside this class, the name ResizeDirection resolves to this nested enum rather than to
        /// the namespace-level enum with the same members.
        /// </summary>
        enum ResizeDirection
        {
            None,
            Left,
            Right,
            Top,
            TopLeft,
            TopRight,
            Bottom,
            BottomLeft,
            BottomRight
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref Boolean handled)
        {
            return IntPtr.Zero;
        }
   }
}
