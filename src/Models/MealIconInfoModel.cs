/*
 * Describes a phone type by code, display name and Android version, all as strings.
 */
namespace ZalveLix.Models;

public class MealIconInfoModel
{
    public string phoneType { get; set; }
    public string phoneTypeName { get; set; }
    public string androidVersion { get; set; }
}
