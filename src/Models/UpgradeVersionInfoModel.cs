/*
 * Carries a new version string and its description text, both as received.
 */
namespace ZalveLix.Models;

public class UpgradeVersionInfoModel
{
    public string newVersion { get; set; }
    public string newVersionInfo { get; set; }
}
