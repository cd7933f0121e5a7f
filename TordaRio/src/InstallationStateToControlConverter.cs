namespace TordaRio
{
    using System;
    using System.Windows.Data;
    using System.Globalization;

    #region ControlConverter Class
    /// <summary>
    /// Converts the current InstallationState into
    /// the control responsible for the current installation state.
    /// </summary>
    public class InstallationStateToControlConverter : IValueConverter
    {
        #region Attributes
        // We must spec up the controls used for caching purposes.

        /// <summary>
        /// Installation Applying Control for a branded setup
        /// </summary>
        private static InstallationApplyingControl cachedApplyingControl;

        /// <summary>
        /// Installation Complete Control
        /// </summary>
        private static InstallationCompleteControl cachedCompleteControl;

        /// <summary>
        /// Installation Setup Options Control
        /// </summary>
        private static InstallationOptionsControl cachedOptionsControl;

        /// <summary>
        /// Installation Licence Control for a branded setup
        /// </summary>
        private static LicenceAgreementControl cachedLicenceControl;

        /// <summary>
        /// Installation Licence Control for an unbranded setup
        /// </summary>
        private static LicenceAgreementUnbrandedControl cachedUnbrandedLicenceControl;

        /// <summary>
        /// Installation Uninstallation Control
        /// </summary>
        private static UninstallationControl cachedUninstallationControl;

        /// <summary>
        /// Installation Initialising Control for a branded setup
        /// </summary>
        private static InstallationInitialisingControl cachedInitialisingControl;

        /// <summary>
        /// Installation Downgrade Control
        /// </summary>
        private static InstallationDowngradeControl cachedDowngradeControl;

        #endregion

        #region Methods

        /// <summary>
        /// Picks the screen for a state. Each control is created on first request and the same
        /// instance is returned afterwards. The caches are static, so all converter instances share
        /// them and a screen keeps its entered values when it is shown again. A WPF element can
        /// have only one parent, so one instance must not be shown in two places at once.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an InstallationState throws InvalidCastException here.
            switch ((InstallationState)value)
            {
                // Branded is read on every call, and each variant has its own cache, so the flag
                // decides which licence screen appears.
                case InstallationState.LicenceAgreement:
                    // Return the branded or unbranded licence agreement depending on which is active
                    if (SetupToolBootstrapper.Branded)
                    {
                        return cachedLicenceControl ?? (cachedLicenceControl = new LicenceAgreementControl());
                    }
                    else
                    {
                        return cachedUnbrandedLicenceControl ?? (cachedUnbrandedLicenceControl = new LicenceAgreementUnbrandedControl());
                    }
                    

                case InstallationState.SetupOptions:
                    return cachedOptionsControl ?? (cachedOptionsControl = new InstallationOptionsControl());

                case InstallationState.Initializing:
                    return cachedInitialisingControl ?? (cachedInitialisingControl = new InstallationInitialisingControl());

                // Nothing is installed yet, so the flow starts at the licence. This shares the
                // licence cache, so both states show the same instance.
                case InstallationState.DetectedAbsent:
                    
                    // Return the branded or unbranded licence agreement depending on which is active
                    if (SetupToolBootstrapper.Branded)
                    {
                        return cachedLicenceControl ?? (cachedLicenceControl = new LicenceAgreementControl());
                    }
                    else
                    {
                        return cachedUnbrandedLicenceControl ?? (cachedUnbrandedLicenceControl = new LicenceAgreementUnbrandedControl());
                    }

                case InstallationState.DetectedNewer:
                    return cachedDowngradeControl ?? (cachedDowngradeControl = new InstallationDowngradeControl());

                case InstallationState.DetectedPresent:
                    return cachedUninstallationControl ?? (cachedUninstallationControl = new UninstallationControl());

                case InstallationState.Applying:
                    return cachedApplyingControl ?? (cachedApplyingControl = new InstallationApplyingControl());

                case InstallationState.Applied:
                    return cachedCompleteControl ?? (cachedCompleteControl = new InstallationCompleteControl());

                // Failure reuses the completion screen, so that screen must present both outcomes.
                case InstallationState.Failed:
                    return cachedCompleteControl ?? (cachedCompleteControl = new InstallationCompleteControl());

				// Any state without a screen throws rather than showing nothing.
				default:
                    throw new InvalidCastException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

    }
    #endregion
}
