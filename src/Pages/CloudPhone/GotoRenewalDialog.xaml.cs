/*
 * Page shown in the mask-layer popup keyed "ADViewPopup", whose two buttons each set isExit, close
 * that popup and record a stat event; only the first button also switches the main window to the
 * purchase view, starting at page 1.
 */
using System.Windows.Controls;
using ZalveLix.Business;
using ZalveLix.Models;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Pages.CloudPhone;

public partial class GotoRenewalDialog : Page
{
    public CloudPhoneModel phoneObj;
    public bool isExit = false;

    public GotoRenewalDialog()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.isExit = true;
        VMaskLayer.Close("ADViewPopup");
        BuyViewModel.ToPage = 1;
        V.MainWindow.VM.ToBuy();
        VLogic.SystemBuriedPointStat("激活码-断线-去购买");
    }

    private void Button1_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        this.isExit = true;
        VMaskLayer.Close("ADViewPopup");
        VLogic.SystemBuriedPointStat("激活码-断线-取消");
    }
}
