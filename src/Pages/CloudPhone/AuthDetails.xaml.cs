/*
 * Shows the details of one grant record and lets the grantor revoke it. The caller sets
 * AuthDetailID, CodeOrAccount and AuthType before the control loads. Page_Loaded then fetches the
 * record and fills the labels, showing either the grant code with its status row or the
 * sub-account. Received grants (AuthType 2) and failed lookups hide the cancel button. Revoking
 * asks for confirmation using the PhoneName stored by the fetch and goes back on success; both
 * copy handlers put the shown code or account on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalveLix.Business;
using ZalveLix.Foundation.Extensions;

namespace ZalveLix.Pages.CloudPhone
{
    /// <summary>
    /// AuthDetails.xaml 的交互逻辑
    /// </summary>
    public partial class AuthDetails : UserControl
    {
        /// <summary>
        /// Record id, used both for the fetch and for revoking.
        /// </summary>
        public long AuthDetailID
        {
            get;
            set;
        }

        /// <summary>
        /// 0为授权码 其他为授权账号
        /// </summary>
        public int CodeOrAccount
        {
            get;
            set;
        }
        /// <summary>
        /// 1为授权 2为被授权
        /// </summary>
        public int AuthType
        {
            get;
            set;
        }

        /// <summary>
        /// 云机名称
        /// </summary>
        public string PhoneName
        {
            get;
            set;
        }
        public AuthDetails()
        {
            InitializeComponent();


        }


        /// <summary>
        /// 请求授权信息
        /// </summary>
        private async void ShowAuthInfo()
        {
            var model = await VLogic.GetAuthRecordDetails(AuthDetailID);
            if (model != null)
            {
                if (AuthType == 2)
                {
                    this.btnCancel.Visibility = Visibility.Collapsed;
                }

                // Kept for the revoke confirmation text; if the fetch returns null it keeps
                // whatever value it had.
                PhoneName = model.phoneName;

                if (CodeOrAccount == 0)
                {
                    lbAuthType.Content = "授权码:";
                    lbAuthNum.Content = model.authCode;
                    this.spCodeStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    lbAuthType.Content = "授权账号:";
                    lbAuthNum.Content = model.subUser;
                    this.spCodeStatus.Visibility = Visibility.Collapsed;
                }

                lbAuthority.Content = model.authority == 0 ? "不可控制" : "可控制";
                lbAuthStatus.Content = model.authStatus == 0 ? "未使用" : "使用中";
                lbExceptTime.Content = model.exceptTime;
                lbPhoneName.Content = model.phoneName;

                // A null validTime counts as expired. Minutes are shown as: zero or less, expired;
                // under 60, minutes; 60 to 1440, hours and minutes (135 gives 2 h 15 min, 1440
                // gives 24 h 0 min); above 1440, days rounded up (1500 gives 2, 2880 gives 2).
                var minutes = model.validTime ?? 0;
                if (minutes <= 0)
                {
                    lbAuthDays.Content = "已过期";
                }
                else if (minutes >= 60 && minutes <= 1440) //按小时
                {
                    lbAuthDays.Content = (minutes / 60).ToString() + "小时" + (minutes % 60).ToString() + "分钟";
                }
                else if (minutes < 60)//按分钟
                {
                    lbAuthDays.Content = minutes.ToString() + "分";
                }
                else
                {
                    int days = minutes % 1440 == 0 ? minutes / 1440 : minutes / 1440 + 1;
                    lbAuthDays.Content = days.ToString() + "天";

                }

            }
            else
            {
                this.btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies whatever the label shows, code or account; interpolation turns null content
            // into an empty string.
            Clipboard.SetDataObject($"{lbAuthNum.Content}");
            VToastBox.Show(this, "已复制到剪贴板", state: VToastState.Success);

        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {

            bool isOK = VDialogBox.Show(new Run[] { new Run { Text = "确定取消 " }, new Run { Text = PhoneName, Foreground = "#3666F2".Brush() }, new Run { Text = " 云手机的授权？" } });
            if (isOK)
            {
                ApiResult oResult = await VLogic.RevokeAuth(AuthDetailID);
                // On failure the server message is shown and the page stays open; only a
                // successful revoke navigates back.
                if (!oResult.IsSuccess)
                {
                    VToastBox.Show(this, oResult.msg, state: VToastState.Warning);
                    return;
                }
                VToastBox.Show(this, "取消授权成功", state: VToastState.Success);
                UINav.GoBack();

            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            // Details are fetched on every load, so the caller's properties must be set before the
            // control is shown.
            ShowAuthInfo();
        }

        private void imgCopy_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Clipboard.SetDataObject($"{lbAuthNum.Content}");
            VToastBox.Show(this, "已复制到剪贴板", state: VToastState.Success);
        }
    }
}
