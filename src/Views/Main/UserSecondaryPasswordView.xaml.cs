/*
 * Lets the user set a secondary password on a dialog page. The input is digits only, and it must
 * be non-empty and typed the same twice. The password goes through V.GetRsaPassword and then
 * VLogic.SetSecondaryPassword. Only a successful result closes the hosting dialog with a true
 * result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalveLix.Views.Main;

/// <summary>
/// 设置二级密码: the password is sent RSA-encrypted.
/// </summary>
public partial class UserSecondaryPasswordView : UserControl
{
    public UserSecondaryPasswordView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Digits only, as the Auth page's password box: space goes through PreviewKeyDown, the rest
    /// through PreviewTextInput.
    /// </summary>
    private void txtPwd_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    private void txtPwd_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = !e.Text.IsNumber();
    }

    private async void btnOK_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(txtPwd.Password))
        {
            VToastBox.ShowWarning("请输入二级密码");
            return;
        }
        if (txtPwd.Password != txtPwd2.Password)
        {
            VToastBox.ShowWarning("两次输入的密码不一致");
            return;
        }

        // The button stays disabled for both awaits, so a second click cannot send another request
        // while this one is pending.
        btnOK.IsEnabled = false;
        var result = await VLogic.SetSecondaryPassword(await V.GetRsaPassword(txtPwd.Password));
        btnOK.IsEnabled = true;
        // A null result counts as a failure, just like IsSuccess false.
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowWarning(result?.msg ?? "设置失败");
            return;
        }
        VToastBox.ShowSuccess("二级密码设置成功");
        VDialogPageView.Get(this).DialogResult = true;
    }
}
