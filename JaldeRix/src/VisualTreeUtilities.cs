using System.Windows;
using System.Windows.Controls;

namespace JaldeRix
{
    /// <summary>
    /// Lookups in the visual tree and in the elements built from a data template.
    /// </summary>
    public static class VisualTreeUtilities
    {
        /// <summary>
        /// Returns the element named elementName in the copy of dataTemplate that contentPresenter
        /// has built, or null when there is none.
        /// </summary>
        public static object GetElementFromDataTemplate(DataTemplate dataTemplate, string elementName, ContentPresenter contentPresenter)
        {
            return dataTemplate.FindName(elementName, contentPresenter);
        }

        /// <summary>
        /// Depth-first search for the first descendant of type T, or null (see
        /// <see cref="PritaraWindow.FindChildByType{T}"/>).
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return PritaraWindow.FindChildByType<T>(parent);
        }
    }
}
