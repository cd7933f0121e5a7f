using System.Windows;

// The program's lookless controls (MenuControl, MenuButton, UnitControl, UnitLightsControl,
// CustomTabControl, CustomTabItem) take their default styles from Themes/Generic.xaml in this
// assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
