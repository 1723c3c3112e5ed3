/*
 * Compares strings piece by piece: runs of digits by numeric value, other characters one at a time
 * ignoring case. When one string runs out, the one with fewer characters left sorts first, and a
 * full tie falls back to ordinal order.
 */
namespace ZalveLix.Foundation
{
    /// <summary>
    /// 自然排序：字符串中的数字段按数值比较，如 "phone2" 排在 "phone10" 前。
    /// </summary>
    public class VNaturalSortComparer : IComparer<string>
    {
        public static VNaturalSortComparer Instance { get; } = new();

        public int Compare(string x, string y)
        {
            // A null sorts before any string; two nulls are equal.
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsAsciiDigit(x[i]) && char.IsAsciiDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsAsciiDigit(x[i])) i++;
                    while (j < y.Length && char.IsAsciiDigit(y[j])) j++;
                    var a = x[si..i].TrimStart('0');
                    var b = y[sj..j].TrimStart('0');
                    // Comparing by digit count, then ordinally, needs no parsing, so long runs
                    // cannot overflow. For example, "2" against "10" is 1 digit against 2, so
                    // phone2 comes first.
                    int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                }
                else
                {
                    int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            int rest = (x.Length - i).CompareTo(y.Length - j);
            // Leading zeros make "a007" and "a7" equal up to here; the ordinal tie-break then puts
            // "a007" first.
            return rest != 0 ? rest : string.CompareOrdinal(x, y);
        }
    }
}
