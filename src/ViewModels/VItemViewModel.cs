/*
 * Pairs a display name with a value of any type, without change notification.
 */
namespace ZalveLix.ViewModels
{
    /// <summary>
    /// 下拉框等列表的一项：显示名与值。
    /// </summary>
    public class VItemViewModel<T>
    {
        public string Name { get; set; }

        public T Value { get; set; }
    }
}
