/*
 * Six sort keys, ascending then descending, numbered 0 to 5 in declaration order.
 */
namespace ZalveLix.Foundation.Enums
{
    /// <summary>
    /// 云机列表排序，值即 PhoneListOrder(int) 的参数。
    /// </summary>
    public enum PhoneItemOrder
    {
        NameAsc,
        NameDesc,
        TimeAsc,
        TimeDesc,
        CreateTimeAsc,
        CreateTimeDesc,
    }
}
