/*
 * Provides a base window that shows a subtitle, a version string and an optional footer element
 * through dependency properties, with its look supplied by a style keyed to its own type. On
 * construction it reads the version from the entry assembly's full name. It also enables keyboard
 * interop so the window receives keys when it is shown modelessly from Windows Forms code. Two
 * static helpers pump the Windows Forms message queue and search the visual tree for the first
 * descendant of a given type.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Reflection;
using System.Windows.Media;

namespace JaldeRix
{
    public class PritaraWindow : Window
    {
        #region Dependency Properties
        public static readonly DependencyProperty FooterItemProperty = DependencyProperty.Register("FooterItem", typeof(UIElement), typeof(PritaraWindow));
        
        /// <summary>
        /// The Dependency Property for the subtitle of the Pritara window.
        /// </summary>
        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(PritaraWindow));

        /// <summary>
        /// The Dependency Property for the version of the Pritara window.
        /// </summary>
        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(string), typeof(PritaraWindow));

        #endregion Dependency Properties

        #region Static Constructors
        static PritaraWindow()
        {
            // Makes WPF look up the default style keyed by PritaraWindow rather than the one
            // inherited from Window, so the theme template written for this class is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritaraWindow), new FrameworkPropertyMetadata(typeof(PritaraWindow)));
        }
        #endregion Static Constructors

        #region Public Properties
        public string Subtitle
        {
            get { return GetValue(SubtitleProperty) as string; }
            set { SetValue(SubtitleProperty, value); }
        }

        public string Version
        {
            get { return GetValue(VersionProperty) as string; }
            set { SetValue(VersionProperty, value); }
        }

        public UIElement FooterItem
        {
            get { return GetValue(FooterItemProperty) as UIElement; }
            set { SetValue(FooterItemProperty, value); }
        }
        #endregion Public Properties

        #region  Constructors

        public PritaraWindow()
        {

            string version = string.Empty;
            var strings = Assembly.GetEntryAssembly().FullName.Split(',');
            version = strings[1].Remove(0, strings[1].IndexOf("=") + 1);
            Version = version;
            ElementHost.EnableModelessKeyboardInterop(this);
        }
        #endregion  Constructors



        public static void DoEvents()
        {
            System.Windows.Forms.Application.DoEvents();
        }

        public static T FindChildByType<T>(DependencyObject parent) where T : DependencyObject
        {
            // Searches depth-first: each child is tested, then its whole subtree is searched
            // before the next sibling. The result is the first match in that order rather than the
            // shallowest one, and null is returned when nothing matches.
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                    return child as T;
                var subchild = FindChildByType<T>(child);
                if (subchild != null)
                    return subchild as T;
            }

            return default(T);
        }
    }
}
