namespace ZalveLix.Foundation.Enums
{
    /// <summary>
    /// 截图格式。
    /// </summary>
    public enum ScreenTypes
    {
        JPG,
        PNG,
    }
}
