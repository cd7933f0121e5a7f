/*
 * Wraps the bootstrapper application so the UI can reach its launch command and engine, and
 * reports the installer's own version. Command and Engine pass straight through to the
 * bootstrapper on each access. Version is read from the executing assembly's file version resource
 * on first access and then cached in the field.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.Reflection;

namespace TordaRio
{
    public class Model
    {
        private Version version;

        public Model(BootstrapperApplication bootstrapper)
        {
            this.Bootstrapper = bootstrapper;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }
        public Command Command { get { return Bootstrapper.Command; } }
        public Engine Engine { get { return Bootstrapper.Engine; } }

        public Version Version
        {
            get
            {               
                if (null == version)
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
                    // new Version(string) throws if FileVersion is null or is not in
                    // major.minor[.build[.revision]] form.
                    version = new Version(fileVersionInfo.FileVersion);
                }

                return version;
            }
        }
    }
}
