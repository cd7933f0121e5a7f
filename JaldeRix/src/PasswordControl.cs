/*
 * A templated control that pairs two PasswordBoxes, found by name in its template, with the string
 * dependency properties IPPassword and IPPasswordConfirm, kept in step both ways. A property
 * change copies its value into the box only when the text differs. A box's PasswordChanged copies
 * its text back into the property, and that same check stops the round trip from repeating. Every
 * box edit compares the two boxes and recolors both of them. PasswordIsInvalid forces both boxes
 * into error colors while it is true. Until OnApplyTemplate runs, property values are only stored
 * and pushed into the boxes there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JaldeRix
{
  public class PasswordControl : Control
  {
    #region Constructors
    static PasswordControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordControl), new FrameworkPropertyMetadata(typeof(PasswordControl)));
    }
    #endregion Constructors

    #region Public Properties
    #region bool PasswordIsInvalid
    /// <summary>
    /// While true, both boxes stay in error colors even when they match. The box handlers never set
    /// it. It changes only from outside or through ValidatePassword.
    /// </summary>
    public bool PasswordIsInvalid
    {
      get { return (bool)GetValue(PasswordIsInvalidProperty); }
      set { SetValue(PasswordIsInvalidProperty, value); }
    }

    public static readonly DependencyProperty PasswordIsInvalidProperty =
    DependencyProperty.Register("PasswordIsInvalid",
      typeof(bool),
      typeof(PasswordControl),
      new PropertyMetadata(false, new PropertyChangedCallback(PasswordIsInvalidChanged), null));
    #endregion bool PasswordIsInvalid

    #region string IPPassword {get;set;}

    public string IPPassword
    {
      get { return (string)GetValue(IPPasswordProperty); }
      set { SetValue(IPPasswordProperty, value); }
    }

    /// <summary>
    /// The default is null. The callback copies each new value into txtPassword once the template
    /// exists.
    /// </summary>
    public static readonly DependencyProperty IPPasswordProperty =
        DependencyProperty.Register(
            "IPPassword",
            typeof(string),
            typeof(PasswordControl),
            new PropertyMetadata(new PropertyChangedCallback(IPPasswordChanged)));
    #endregion string IPPassword {get;set;}

    #region string IPPasswordConfirm {get;set;}
    public string IPPasswordConfirm
    {
      get { return (string)GetValue(IPPasswordConfirmProperty); }
      set { SetValue(IPPasswordConfirmProperty, value); }
    }

    public static readonly DependencyProperty IPPasswordConfirmProperty =
        DependencyProperty.Register(
            "IPPasswordConfirm",
            typeof(string),
            typeof(PasswordControl),
            new PropertyMetadata(new PropertyChangedCallback(IPConfirmPasswordChanged)));
    #endregion string IPPasswordConfirm {get;set;}

    #region string PassWordLabel
    public string IPPasswordLabel
    {
      get { return (string)GetValue(IPPasswordLabelProperty); }
      set { SetValue(IPPasswordLabelProperty, value); }
    }

    /// <summary>
    /// The default is an empty string. The confirm label registers no metadata, so its default is
    /// null.
    /// </summary>
    public static readonly DependencyProperty IPPasswordLabelProperty =
        DependencyProperty.Register("IPPasswordLabel", typeof(string), typeof(PasswordControl), new PropertyMetadata(string.Empty));
    #endregion string PassWordLabel

    #region string PassWordConfirmLabel
    public string IPPasswordConfirmLabel
    {
      get { return (string)GetValue(IPPasswordConfirmLabelProperty); }
      set { SetValue(IPPasswordConfirmLabelProperty, value); }
    }

    public static readonly DependencyProperty IPPasswordConfirmLabelProperty =
        DependencyProperty.Register("IPPasswordConfirmLabel", typeof(string), typeof(PasswordControl), null);
    #endregion string PassWordConfirmLabel
    #endregion Public Properties

    #region Public Methods
    /// <summary>
    /// A missing template part makes FindName return null, and the subscription below then throws.
    /// A part that is not a PasswordBox makes the cast throw. Stored values are copied into the
    /// boxes before the handlers are attached, so this first fill does not write back into the
    /// properties.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      txtPassword = (PasswordBox)Template.FindName("txtPassword", this);
      txtPasswordConfirm = (PasswordBox)Template.FindName("txtPasswordConfirm", this);

      this.ChangeToPassword(IPPassword);
      this.ChangeToConfirmPassword(IPPasswordConfirm);

      txtPassword.PasswordChanged += TxtPassword_PasswordChanged;
      txtPasswordConfirm.PasswordChanged += TxtPasswordConfirm_PasswordChanged;

      // Applies the current flag. True paints both boxes as errors, and false clears both back to
      // their styled colors.
      this.InvalidatePasswordBorder(PasswordIsInvalid);
      this.InvalidatePasswordConfirmBorder(PasswordIsInvalid);
    }

    #endregion Public Methods

    #region Private Methods
    /// <summary>
    /// Both calls recolor both boxes, so one call alone would give the same result.
    /// </summary>
    private static void PasswordIsInvalidChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var changedControl = d as PasswordControl;
      if (changedControl != null)
      {
        changedControl.InvalidatePasswordBorder((bool)e.NewValue);
        changedControl.InvalidatePasswordConfirmBorder((bool)e.NewValue);
      }
    }

    private static void IPConfirmPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var changedControl = d as PasswordControl;
      if (changedControl != null)
      {
        changedControl.ChangeToConfirmPassword((string)e.NewValue);
      }
    }

    private static void IPPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var changedControl = d as PasswordControl;
      if (changedControl != null)
      {
        changedControl.ChangeToPassword((string)e.NewValue);
      }
    }

    /// <summary>
    /// Does nothing before the template exists or when the box already holds the value. Without the
    /// equality check, every PasswordChanged would set the property and push the same text back in
    /// again.
    /// </summary>
    private void ChangeToPassword(string password)
    {
      if (txtPassword != null && password != txtPassword.Password)
      {
        txtPassword.Password = password;
      }
    }

    private void ChangeToConfirmPassword(string password)
    {
      if (txtPasswordConfirm != null && password != txtPasswordConfirm.Password)
      {
        txtPasswordConfirm.Password = password;
      }
    }

    /// <summary>
    /// Colors are set before the flag. If the flag was still true, the false calls leave both boxes
    /// red. Setting the flag to false then raises PasswordIsInvalidChanged, which clears them.
    /// </summary>
    private void ValidatePassword(object sender, RoutedEventArgs e)
    {
      if (txtPassword.Password == txtPasswordConfirm.Password)
      {
        InvalidatePasswordBorder(false);
        InvalidatePasswordConfirmBorder(false);
        PasswordIsInvalid = false;
      }
      else
      {
        InvalidatePasswordBorder(true);
        InvalidatePasswordConfirmBorder(true);
        PasswordIsInvalid = true;
      }
    }

    /// <summary>
    /// For example, "ab" against a confirm of "a" marks both boxes red, and making them equal
    /// clears both unless PasswordIsInvalid is true. string.Compare here is culture-sensitive,
    /// unlike the == in ValidatePassword.
    /// </summary>
    private void TxtPassword_PasswordChanged(object sender, RoutedEventArgs e)
    {
      IPPassword = txtPassword.Password;

      if (string.Compare(txtPasswordConfirm.Password, txtPassword.Password) != 0)
      {
        InvalidatePasswordBorder(true);
      }
      else
      {
        InvalidatePasswordBorder(false);
      }
    }

    private void TxtPasswordConfirm_PasswordChanged(object sender, RoutedEventArgs e)
    {
      IPPasswordConfirm = txtPasswordConfirm.Password;

      if (string.Compare(txtPasswordConfirm.Password, txtPassword.Password) != 0)
      {
        InvalidatePasswordConfirmBorder(true);
      }
      else
      {
        InvalidatePasswordConfirmBorder(false);
      }
    }

    /// <summary>
    /// While PasswordIsInvalid is true, both boxes stay in error colors whatever isInvalid says. Otherwise
    /// isInvalid colors both boxes together.
    /// </summary>
    private void InvalidatePasswordBorder(bool isInvalid)
    {
      if (txtPassword != null)
      {
        if (!PasswordIsInvalid)
        {
          SetPasswordColors(txtPassword, isInvalid);
          SetPasswordColors(txtPasswordConfirm, isInvalid);
        }
        else
        {
          SetPasswordColors(txtPassword, true);
          SetPasswordColors(txtPasswordConfirm, true);
        }
      }
    }

    /// <summary>
    /// Works the same as InvalidatePasswordBorder and recolors both boxes, not just the confirm
    /// box.
    /// </summary>
    private void InvalidatePasswordConfirmBorder(bool isInvalid)
    {
      if (txtPassword != null)
      {
        if (!PasswordIsInvalid)
        {
          SetPasswordColors(txtPassword, isInvalid);
          SetPasswordColors(txtPasswordConfirm, isInvalid);
        }
        else
        {
          SetPasswordColors(txtPassword, true);
          SetPasswordColors(txtPasswordConfirm, true);
        }
      }
    }

    /// <summary>
    /// The error brushes are built fresh on each call. ClearValue removes the local values, so the
    /// border and background from the template or style show again.
    /// </summary>
    private void SetPasswordColors(PasswordBox pwb, bool inError)
    {
      if (inError)
      {
        pwb.BorderBrush = (new System.Windows.Media.BrushConverter().ConvertFrom("#FFC60C30") as SolidColorBrush);
        pwb.Background = (new System.Windows.Media.BrushConverter().ConvertFrom("#fefafa") as SolidColorBrush);
      }
      else
      {
        pwb.ClearValue(PasswordBox.BorderBrushProperty);
        pwb.ClearValue(PasswordBox.BackgroundProperty);
      }
    }
    #endregion Private Methods

    #region Private Fields
    private PasswordBox txtPassword;
    private PasswordBox txtPasswordConfirm;
    #endregion Private Fields
  }
}
