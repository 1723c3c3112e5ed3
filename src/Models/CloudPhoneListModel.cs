/*
 * Service response wrapper holding the list of cloud phones in diskInfo.
 */
namespace ZalveLix.Models;

public class CloudPhoneListModel
{
    public List<CloudPhoneModel> diskInfo { get; set; }
}
