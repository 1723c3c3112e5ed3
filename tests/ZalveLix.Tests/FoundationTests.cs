/*
 * Tests static helpers of the Foundation layer with no server: the touch id pool, the SQLite
 * store, natural sorting and mobile-number checks.
 */
using ZalveLix.Foundation;
using ZalveLix.Foundation.AndroidTouch;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Models;

namespace ZalveLix.Tests;

/// <summary>
/// The pool's state is static, so Reset runs at the start and end of the test.
/// </summary>
[Collection(nameof(TouchIdManager))]
public class TouchIdManagerTests
{
    [Fact]
    public void AllocatesRoundRobinUpToTenTouches()
    {
        TouchIdManager.Reset();
        Assert.Equal(1, TouchIdManager.Allocate());
        TouchIdManager.Release(1);
        // A released id is not handed out again at once.
        Assert.Equal(2, TouchIdManager.Allocate());

        TouchIdManager.Reset();
        // Ten allocations take 1 to 9 and then 0. An eleventh throws, and once 4 is freed it is
        // the id returned.
        var ids = Enumerable.Range(0, 10).Select(_ => TouchIdManager.Allocate()).ToArray();
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 0 }, ids);
        Assert.Throws<InvalidOperationException>(() => TouchIdManager.Allocate());

        TouchIdManager.Release(4);
        Assert.Equal(4, TouchIdManager.Allocate());
        TouchIdManager.Reset();
    }
}

public class FoundationTests
{
    [Fact]
    public void SQLiteKeepsUserOptionsAndTips()
    {
        var path = Path.Combine(Path.GetTempPath(), $"zalvelix-{Guid.NewGuid():N}.db");
        try
        {
            VSQLite.Open(path);
            // A new database has no UserOptions row 0, and inserting the same options twice leaves
            // one row with the later values.
            Assert.Null(VSQLite.Select<UserOptions, long>(0));

            var options = new UserOptions { PhoneListOrder = 3, IsShortcutKey = true, ShortcutKey = "B" };
            VSQLite.Insert(options);
            options.ShortcutKey = "C";
            VSQLite.Insert(options);
            var back = VSQLite.Select<UserOptions, long>(0);
            Assert.Equal((3, true, "C"), (back.PhoneListOrder, back.IsShortcutKey, back.ShortcutKey));
            Assert.Equal(1, VSQLite.ExecuteScalar<int>("select count(*) from UserOptions"));

            // tips is read with a $id parameter, and an id with no row gives null.
            VSQLite.ExecuteNonQuery($"replace into tips(id,sync_op) values('1','1')");
            Assert.Equal("1", VSQLite.ExecuteScalar<string>("select sync_op from tips where id = $id", ("$id", "1")));
            Assert.Null(VSQLite.ExecuteScalar<string>("select sync_op from tips where id = '2'"));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void NaturalSortComparesDigitsAsNumbers()
    {
        // Digit runs compare as numbers and letters ignore case: phone1 < Phone2 < phone02a (02
        // equals 2, and the extra a sorts later) < phone10.
        var names = new[] { "phone10", "Phone2", "phone1", "pad", "phone02a" };
        Assert.Equal(new[] { "pad", "phone1", "Phone2", "phone02a", "phone10" }, names.OrderBy(x => x, V.NaturalSortComparer));
    }

    [Fact]
    public void TransferAndGrantAccountsAreMobileNumbers()
    {
        Assert.True("13812345678".IsPhone());
        // Ten digits are not accepted, and neither are eleven starting with 2.
        Assert.False("1381234567".IsPhone() || "23812345678".IsPhone());
    }
}
