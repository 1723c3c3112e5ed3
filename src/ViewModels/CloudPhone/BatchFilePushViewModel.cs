/*
 * A dialog model for pushing a local file to several phones. SelectFile fills FilePath through a
 * file dialog, limited to APKs when FileType is 1. Ok checks the file, uploads it for all CardIds
 * in one request, and closes the dialog with a true result on success.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;

namespace ZalveLix.ViewModels.CloudPhone;

/// <summary>
/// Uploads one file for the phones of CardIds: FileType 1 installs it as an APK, 2 pushes it as a file.
/// </summary>
public partial class BatchFilePushViewModel : ViewModelBase
{
    [ObservableProperty] string filePath;

    bool isUploading;

    public int FileType { get; set; }
    public List<long> CardIds { get; set; } = new();

    public string Title => FileType == 1 ? $"安装APK（{CardIds.Count}台）" : $"上传文件（{CardIds.Count}台）";

    public void SelectFile()
    {
        var dialog = new OpenFileDialog { Filter = FileType == 1 ? "APK|*.apk" : "所有文件|*.*" };
        if (dialog.ShowDialog() == true)
        {
            FilePath = dialog.FileName;
        }
    }

    public void Close() => VDialogPageView.Get(View)?.Close();

    public async void Ok()
    {
        if (FilePath.IsNullOrWhiteSpace() || !File.Exists(FilePath))
        {
            VToastBox.ShowWarning("请选择文件");
            return;
        }
        // Checked after validation, so a second Ok during an upload returns silently.
        if (isUploading) return;

        isUploading = true;
        var result = await VLogic.UploadFile(CardIds, FileType, FilePath);
        // Reset before the result is checked, so a failed upload can be retried.
        isUploading = false;
        if (result?.IsSuccess != true)
        {
            VToastBox.ShowError(result?.msg ?? "上传失败");
            return;
        }

        // A true DialogResult tells the opener that the upload succeeded.
        VDialogPageView.Get(View).DialogResult = true;
        VToastBox.ShowSuccess(FileType == 1 ? "安装成功" : "上传成功");
    }
}
