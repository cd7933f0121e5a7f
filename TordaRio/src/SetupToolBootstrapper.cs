/*
 * Entry point that the WiX Burn engine loads through the assembly attribute. For an uninstall that
 * is part of an upgrade, it calls detect, plan and apply with no window and then quits. Otherwise
 * it stores the model, product name and branding flag in statics, builds the branded or unbranded
 * window over one view model, and blocks in that window's dispatcher loop. When the window closes,
 * it quits with exit code zero.
 */
using System;
using System.Windows;

[assembly: Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication(typeof(TordaRio.SetupToolBootstrapper))]

namespace TordaRio
{
    public class SetupToolBootstrapper : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication
    {
        public static Model Model { get; private set; }
        public static Window View { get; private set; }
        public static bool Branded { get; private set; }
        public static string ProductName { get; private set; }

        protected override void Run()
        {
            var app = new Application();

            if (Command.Action == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall &&
                Command.Relation == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelationType.Upgrade)
            {
                Engine.Detect();
                Engine.Plan(Command.Action);
                Engine.Apply(IntPtr.Zero);

                // Quit the bootstrap application
                Engine.Quit(0);
            }
            else
            {
                Model = new Model(this);
                var viewModel = new InstallerViewModel();
                ProductName = Engine.StringVariables["ProductName"];
                // Any InstallType other than exactly "Unbranded" selects the branded window.
                Branded = Engine.StringVariables["InstallType"] != "Unbranded";

                if (Branded)
                {
                    View = new InstallerView(viewModel);
                    // Refresh follows view creation so the bound window picks up ProductName,
                    // which was set after the view model was built.
                    viewModel.Refresh();
                    (View as InstallerView).Run();
                }
                else
                {
                    View = new InstallerViewUnbranded(viewModel);
                    viewModel.Refresh();
                    (View as InstallerViewUnbranded).Run();
                }

                // Quit the bootstrap application
                Engine.Quit(0);
            }
        }
    }
}
