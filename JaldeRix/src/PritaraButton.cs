/*
 * Defines a button that shows an optional symbol string beside its content. It moves between three
 * layout visual states depending on whether the symbol is visible and which side it sits on.
 * Changes to SymbolVisibility or SymbolFirst, and each template application, all go to
 * handleContentPositioning, which picks the state and sets a matching margin on the content part.
 * That method does nothing until OnApplyTemplate has found the template parts, so values set
 * earlier are applied when the template arrives. Symbol and ContentVisibility have no callbacks
 * and are left for the template to use.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeRix {
    [TemplateVisualState(Name = "LayoutNormal", GroupName = "LayoutStates")]
    [TemplateVisualState(Name = "SymbolLeft", GroupName = "LayoutStates")]
    [TemplateVisualState(Name = "SymbolRight", GroupName = "LayoutStates")]
    public class PritaraButton : Button {

        /// <summary>
        /// Points default style lookup at this type, so the theme's PritaraButton style is used
        /// instead of Button's.
        /// </summary>
        static PritaraButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PritaraButton), new FrameworkPropertyMetadata(typeof(PritaraButton)));
        }

        public PritaraButton() {
            // Repeats the static style key override on each instance, so the theme style for
            // PritaraButton is looked up.
            this.DefaultStyleKey = typeof(PritaraButton);
        }


        #region SymbolVisibility Property


        public Visibility SymbolVisibility {
            get { return (Visibility)GetValue(SymbolVisibilityProperty); }
            set { SetValue(SymbolVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to Collapsed, so a new button starts in LayoutNormal once its template is
        /// applied.
        /// </summary>
        public static readonly DependencyProperty SymbolVisibilityProperty = DependencyProperty.Register("SymbolVisibility",
                                                                                                    typeof(Visibility),
                                                                                                    typeof(PritaraButton),
                                                                                                    new PropertyMetadata(Visibility.Collapsed, SymbolVisibilityChanged));

        /// <summary>
        /// This applies the new visibility together with the current SymbolFirst value.
        /// </summary>
        private static void SymbolVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PritaraButton button = d as PritaraButton;
            if (button != null)
                button.handleContentPositioning(button.SymbolFirst, (Visibility)e.NewValue);
        }

        #endregion

        #region Symbol Property


        public string Symbol {
            get { return (string)GetValue(SymbolProperty); }
            set { SetValue(SymbolProperty, value); }
        }

        public static readonly DependencyProperty SymbolProperty = DependencyProperty.Register("Symbol",
                                                                                                    typeof(string),
                                                                                                    typeof(PritaraButton),
                                                                                                    new PropertyMetadata(""));


        #endregion

        #region SymbolFirst Property


        public bool SymbolFirst {
            get { return (bool)GetValue(SymbolFirstProperty); }
            set { SetValue(SymbolFirstProperty, value); }
        }

        /// <summary>
        /// Defaults to true, so a symbol made visible without setting this property goes on the
        /// left.
        /// </summary>
        public static readonly DependencyProperty SymbolFirstProperty = DependencyProperty.Register("SymbolFirst",
                                                                                                    typeof(bool),
                                                                                                    typeof(PritaraButton),
                                                                                                    new PropertyMetadata(true,SymbolFirstChanged));

        /// <summary>
        /// Mirrors SymbolVisibilityChanged with the roles swapped: it applies the new side together
        /// with the current visibility.
        /// </summary>
        private static void SymbolFirstChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            PritaraButton button = d as PritaraButton;
            if (button != null)
                button.handleContentPositioning((bool)e.NewValue,button.SymbolVisibility);
        }


        #endregion
        #region ContentVisibility Property


        public Visibility ContentVisibility {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ContentVisibilityProperty = DependencyProperty.Register("ContentVisibility",
                                                                                                    typeof(Visibility),
                                                                                                    typeof(PritaraButton),
                                                                                                    new PropertyMetadata(Visibility.Visible));


        #endregion

        /// <summary>
        /// Only a Visible symbol selects a side state; Hidden and Collapsed both fall to
        /// LayoutNormal with a zero margin. The 8-unit margin sits on the content's side facing the
        /// symbol. For example, SymbolFirst true gives SymbolLeft and a left margin of 8. States
        /// change without transitions.
        /// </summary>
        internal void handleContentPositioning(bool symbolFirst, Visibility symbolVisibility) {
            // There are no parts to adjust before the template is applied, and OnApplyTemplate
            // calls back here afterwards.
            if (parentGrid == null)
				return;
            if (symbolVisibility == Visibility.Visible) {
                if (symbolFirst) {
                    VisualStateManager.GoToState(this, "SymbolLeft", false);
                    mainContent.Margin = new Thickness(8, 0, 0, 0);
                }
                else {
                    VisualStateManager.GoToState(this, "SymbolRight", false);
                    mainContent.Margin = new Thickness(0, 0, 8, 0);
                }
            }
            else {
                VisualStateManager.GoToState(this, "LayoutNormal", false);
                mainContent.Margin = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// These are template parts found by name in OnApplyTemplate, and parentGrid serves as the
        /// readiness check.
        /// </summary>
        private Grid parentGrid;
        private ContentControl mainContent;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // The casts expect the template to contain a Grid named ParentGrid and a
            // ContentControl named i2_Button_Text.
            parentGrid = (Grid)this.Template.FindName("ParentGrid",this);
            mainContent = (ContentControl)this.Template.FindName("i2_Button_Text",this);
            // Applies the layout for property values that were set before the template existed.
            handleContentPositioning(SymbolFirst, SymbolVisibility);
        }
	}


   
}
