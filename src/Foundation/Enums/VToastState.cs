/*
 * Kind of toast message; VToastBox picks the text colour from it.
 */
namespace ZalveLix.Foundation.Enums
{
    public enum VToastState
    {
        Info,
        Success,
        Warning,
        Error,
    }
}
