/*
 * The two orientations a screen can take: vertical or horizontal.
 */
namespace ZalveLix.Foundation.Enums
{
    public enum VScreenDirection
    {
        Vertical,
        Horizontal,
    }
}
