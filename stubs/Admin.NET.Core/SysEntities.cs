// Replacement for Admin.NET.Core's system entities that the project uses: menus and files.
using SqlSugar;

namespace Admin.NET.Core;

public enum MenuTypeEnum
{
    Dir = 1,
    Menu = 2,
    Btn = 3
}

[SugarTable("SysMenu")]
public class SysMenu
{
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }

    /// <summary>Parent menu id.</summary>
    public long Pid { get; set; }

    public MenuTypeEnum Type { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    /// <summary>Permission key of a button.</summary>
    public string Permission { get; set; }

    public int OrderNo { get; set; }
}

[SugarTable("SysFile")]
public class SysFile
{
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }

    /// <summary>"Local" for files kept on this machine.</summary>
    public string BucketName { get; set; }

    public string FileName { get; set; }

    public string FileType { get; set; }

    /// <summary>Folder of the file, relative to the upload root.</summary>
    public string FilePath { get; set; }

    public string Suffix { get; set; }

    public long SizeKb { get; set; }

    public string Url { get; set; }
}
