/*
 * Checks that button menus are seeded only once across repeated starts on the same temporary
 * database file, and that nothing is seeded when database init is off.
 */
using Admin.NET.Core;
using Xunit;

namespace Lanvirex.Application.Tests;

public class SeedTests
{
    [Fact]
    public void StartingTwiceAddsEachButtonOnceAndNothingWithoutInitDb()
    {
        var dbFile = Path.Combine(Path.GetTempPath(), $"lanvirex-seed-{Guid.NewGuid():N}.db");
        List<SysMenu> Buttons(AppFixture app) => app.Db.Queryable<SysMenu>().Where(u => u.Type == MenuTypeEnum.Btn).ToList();

        // The two parent menus are inserted after the first start, so a later start must add their
        // buttons.
        using (var first = new AppFixture(dbFile))
            first.Db.Insertable(new List<SysMenu>
            {
                new() { Id = 1, Name = "qmInspectItem", Type = MenuTypeEnum.Menu },
                new() { Id = 2, Name = "stkInNotice", Type = MenuTypeEnum.Menu }
            }).ExecuteCommand();
        using (new AppFixture(dbFile))
        {
        }

        using (var again = new AppFixture(dbFile))
        {
            var buttons = Buttons(again);
            // The count of distinct (Pid, Permission) pairs must equal the total, so no button was
            // added twice.
            Assert.Equal(buttons.Count, buttons.Select(u => (u.Pid, u.Permission)).Distinct().Count());
            var page = buttons.Single(u => u.Pid == 1 && u.Permission == "qmInspectItem/page");
            Assert.Equal(100, page.OrderNo);
            Assert.Equal("查询", page.Title);
            Assert.Contains(buttons, u => u.Pid == 2 && u.Permission == "stkInNotice|bdBarcode/print");
            // Removes all buttons so the last start, with init off, can be shown to add none.
            again.Db.Deleteable(buttons).ExecuteCommand();
        }

        using var off = new AppFixture(dbFile, enableInitDb: false);
        Assert.Empty(Buttons(off));
    }
}
