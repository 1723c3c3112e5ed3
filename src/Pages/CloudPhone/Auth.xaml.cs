/*
 * Lets the user grant another account time-limited access to one of their own cloud phones, and
 * lists existing grant records. Checking the grant radio loads the user's phones, drops those that
 * cannot be granted and fills the combo box. A phone-number account plus a whole day count within
 * the selected phone's validity enables OK, which sends the RSA-encrypted password with the phone
 * id and days. Checking the records radio switches panels and queries records filtered by search
 * text and grant direction; each row can revoke its grant or open a details page. DefaultId, set
 * from outside, preselects a phone for one load.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalveLix.Business;
using ZalveLix.Controls;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;

namespace ZalveLix.Pages.CloudPhone
{
    /// <summary>
    /// 云机授权
    /// </summary>
    public partial class Auth : UserControl
    {
        /// <summary>
        /// Id of a phone to preselect on the next list load; being static it is shared across
        /// instances, and it is cleared to 0 after each successful load.
        /// </summary>
        public static long DefaultId = 0;
        /// <summary>
        /// Tab to start on: 3 opens the records tab, any other value opens the grant tab.
        /// </summary>
        public int indexPage = 1;

        public Auth()
        {
            InitializeComponent();


            // All three inputs rerun the same validation, so the OK button follows every edit.
            this.txtNameStr.TextChanged += Txt_TextChanged;
            this.txtAccount.TextChanged += Txt_TextChanged;
            this.txtPwdStr.PasswordChanged += Txt_TextChanged;
        }

        private void Txt_TextChanged(object sender, RoutedEventArgs e)
        {
            Checked();
        }

        /// <summary>
        /// Enables OK only when the account passes IsPhone and the days text parses as an int whose
        /// length in minutes (days × 1440) does not exceed the selected phone's validTime. Example:
        /// 3 days gives 4320, so a phone with validTime 2880 shows the warning and keeps OK
        /// disabled. With no phone selected any parsed number counts, and the password is not
        /// checked here.
        /// </summary>
        private void Checked()
        {
            var isPhone = this.txtAccount.Text.IsPhone();
            bool isTime = false;
            if (int.TryParse(txtNameStr.Text, out int nameTime))
            {
                var phonedata = cmbChoosePhone.SelectedItem as CloudPhoneModel;
                // The long literal makes the product long, so large day counts cannot overflow
                // int.
                if (phonedata != null && nameTime * 1440L > phonedata.validTime)//授权时间大于了云手机有效期
                {
                    VToastBox.ShowWarning("授权天数不可超过云手机的有效期");
                }
                else
                    isTime = true;
            }

            this.btnOK.IsEnabled = isPhone && isTime;
        }

        public string phone { get; set; }

        /// <summary>
        /// 加载自己云机列表
        /// </summary>
        public async void LoadPhoneObjs()
        {
            VLoding.Loading(true);
            var response = await VLogic.GetCloudPhoneListAll();
            VLoding.Loading(false);
            if (response != null && response.IsSuccess)
            {
                var sortList = response.As()?.diskInfo;
                // An empty list leaves the panels as Page_Loaded set them, with the initial panel
                // g0 still shown.
                if (sortList == null || sortList.Count == 0)
                    return;
                this.ghead.Visibility = Visibility.Visible;
                this.g0.Visibility = Visibility.Collapsed;
                this.g1.Visibility = Visibility.Visible;
                this.g3.Visibility = Visibility.Collapsed;

                // Drops phones that cannot be granted: free trials (freeTrial "10"), sourceType 1
                // or 2, time phones, phones with under one day (1440) left, and phones already
                // marked in authPhone or phoneAuthStatus. If none remain, the grant panel is shown
                // but the combo is left unfilled.
                sortList.RemoveAll(x => x.freeTrial == "10" || x.sourceType == 1 || x.sourceType == 2
                                 || x.IsTimePhone || x.validTime < 1440 || x.authPhone == "1" || x.phoneAuthStatus == "1");
                if (sortList.Count == 0)
                    return;
                sortList.ForEach(x =>
                {
                    // Label is the name plus whole days left, floor of validTime / 1440 with a
                    // minimum of 1; e.g. 4320 gives 3 and 2000 gives 1. Expired phones get an
                    // expired marker instead.
                    x.diskName2 = x.overdue ? (x.diskName + " (已过期)") : x.diskName + $" (剩{(x.validTime / 1440 == 0 ? 1 : x.validTime % 1440 > 0 ? x.validTime / 1440 : x.validTime / 1440)}天)";
                });

                this.cmbChoosePhone.DataSource = sortList;

                if (DefaultId != 0)
                {
                    // FindIndex returns -1 when the id is not in the list, which leaves nothing
                    // selected instead of falling back to the first item.
                    this.cmbChoosePhone.SelectedIndex = sortList.FindIndex(x => x.id == DefaultId);
                }
                else if (this.cmbChoosePhone.SelectedIndex == -1 && sortList.Count > 0)//默认选中第一个
                {
                    this.cmbChoosePhone.SelectedIndex = 0;
                }
                // Reset so the preselection applies to this load only.
                DefaultId = 0;
            }
        }

        /// <summary>
        /// Redraws the combo's own text as two runs: the phone name in dark grey, then the days
        /// left (same rule as diskName2) in smaller blue text.
        /// </summary>
        private void cmbChoosePhone_Selected(object sender, VComboBoxSelectedArgs e)
        {
            VComboBox comboBox = (VComboBox)sender;
            CloudPhoneModel cloudPhoneModel = (CloudPhoneModel)e.Value;
            calculateText(cloudPhoneModel);
            string GetRestDay() => cloudPhoneModel.overdue ? " (已过期)" : $" (剩{(cloudPhoneModel.validTime / 1440 == 0 ? 1 : cloudPhoneModel.validTime % 1440 > 0 ? cloudPhoneModel.validTime / 1440 : cloudPhoneModel.validTime / 1440)}天)";

            void calculateText(CloudPhoneModel phone)
            {
                comboBox.Inlines.Clear();
                comboBox.Inlines.Add(new Run(phone.diskName) { Foreground = "#333333".Brush() });
                comboBox.Inlines.Add(new Run(GetRestDay()) { Foreground = "#3666F2".Brush(), FontSize = 12 });
            }
        }

        /// <summary>
        /// Puts the panels into their initial state, binds the combo to show diskName2 and carry
        /// id, then checks one radio; that radio's Checked handler does the actual loading.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.ghead.Visibility = Visibility.Collapsed;
            this.g0.Visibility = Visibility.Visible;
            this.g1.Visibility = Visibility.Collapsed;
            this.g3.Visibility = Visibility.Collapsed;

            cmbChoosePhone.DisplayName = "diskName2";
            cmbChoosePhone.DisplayValue = "id";
            cmbChoosePhone.ScrollChanged += CmbChoosePhone_ScrollChanged;
            if (indexPage == 3)
                this.ReportRadio.IsChecked = true;
            else
                this.SetRadio.IsChecked = true;
        }

        private void CmbChoosePhone_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        private void xAutoReport_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show 1-based row numbers.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        private void SetRadio_Checked(object sender, RoutedEventArgs e)
        {
            LoadPhoneObjs();
        }

        private void ReportRadio_Checked(object sender, RoutedEventArgs e)
        {
            this.g0.Visibility = Visibility.Collapsed;
            this.g1.Visibility = Visibility.Collapsed;
            this.g3.Visibility = Visibility.Visible;
            ReflushAuthRecordList();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var authRecord = (sender as FrameworkElement).DataContext as AuthRecordModel;
        }

        /// <summary>
        /// Asks for confirmation naming the phone, revokes by record id, shows the server's message
        /// and reloads the list whatever the outcome.
        /// </summary>
        private async void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var authRecord = (sender as FrameworkElement).DataContext as AuthRecordModel;
            bool isOK = VDialogBox.Show(new Run[] { new Run { Text = "确定取消 " }, new Run { Text = authRecord.phoneName, Foreground = "#3666F2".Brush() }, new Run { Text = " 云手机的授权?" } });
            if (isOK)
            {
                ApiResult oResult = await VLogic.RevokeAuth(authRecord.id);
                VToastBox.Show(this, oResult.msg);
                ReflushAuthRecordList();
            }
        }

        private void txtCode_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blocks spaces in the days box.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }

        private void txtCode_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            // Rejects a leading 0, so together with the digit check a typed count starts at 1 or
            // more.
            if (textbox != null && textbox.Text.Length == 0 && e.Text == "0")
            {
                e.Handled = true;
                return;
            }
            if (!e.Text.IsNumber())
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Disables OK for the duration of the request. Sends the trimmed account, the encrypted
        /// password, the selected phone id (0 if none) and the days. A null result shows a fallback
        /// failure message, and OK is re-enabled afterwards in every case.
        /// </summary>
        private async void btnAuth_Click(object sender, RoutedEventArgs e)
        {
            this.btnOK.IsEnabled = false;
            long UserCardId = 0;
            string SubUser = txtAccount.Text.Trim();
            int Days = txtNameStr.Text.Trim().ToInt32();
            CloudPhoneModel phone = this.cmbChoosePhone.SelectedItem as CloudPhoneModel;
            if (phone != null)
            {
                UserCardId = phone.id;
            }
            var pwd = await V.GetRsaPassword(this.txtPwdStr.Password);
            ApiResult oResult = await VLogic.SetPhoneAuthUserPhone(SubUser, pwd, UserCardId, Days);

            VToastBox.Show(this, oResult?.msg ?? "操作失败", state: oResult?.IsSuccess == true ? VToastState.Success : VToastState.Warning);
            this.btnOK.IsEnabled = true;
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private async void ReflushAuthRecordList()
        {
            // Maps the direction label chosen in the popup to the API filter: the grant label
            // becomes "1", the granted-to-me label "2", and any other label an empty string.
            ApiResult<List<AuthRecordModel>> response = await VLogic.GetAuthRecords(txtSerach.Text, txtAuthTypeStr.Text == "授权" ? "1" : (txtAuthTypeStr.Text == "被授权" ? "2" : ""));
            // A null payload is treated as an empty list, so the grid always receives a list.
            List<AuthRecordModel> records = response.As() ?? new List<AuthRecordModel>();
            // The empty placeholder is shown only when there are no records.
            if (records.Count > 0)
            {
                xAutoReport.Visibility = Visibility.Visible;
                this.spEmpty.Visibility = Visibility.Collapsed;
            }
            else
            {
                xAutoReport.Visibility = Visibility.Visible;
                this.spEmpty.Visibility = Visibility.Visible;
            }
            this.xAutoReport.ItemsSource = records;
        }

        private void btnbuyPhone_Click(object sender, RoutedEventArgs e)
        {

            V.MainWindow.VM.ToBuy();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            ReflushAuthRecordList();
        }

        private void txtSerach_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Blocks only a leading space in the search box; spaces after some text are allowed.
            if (txtSerach.Text.Length == 0 && e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            VDialogPageView.ShowDialog(new Views.Main.UserSecondaryPasswordView());
        }

        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            popAuthType.IsOpen = true;
        }

        /// <summary>
        /// Each direction option writes its label into txtAuthTypeStr, which ReflushAuthRecordList
        /// reads as the filter, then closes the popup and reloads.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            txtAuthTypeStr.Text = $"{(sender as RadioButton)?.Content}";
            popAuthType.IsOpen = false;
            ReflushAuthRecordList();
        }


        /// <summary>
        /// 详情查看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Mouse-event overload of Button_Click: opens the details page for the row's record,
            // passing its id and authType.
            var authRecord = (sender as FrameworkElement).DataContext as AuthRecordModel;
            V.MainWindow.VM.ToAuthDetails(authRecord.id, authRecord.authType);
        }
    }
}
