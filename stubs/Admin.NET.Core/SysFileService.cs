// Replacement for Admin.NET.Core's file service: stores base64 uploads in a local folder.
using Furion.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Yitter.IdGenerator;

namespace Admin.NET.Core;

public class UploadFileFromBase64Input
{
    /// <summary>The file's base64, optionally as a data URL ("data:image/png;base64,...").</summary>
    public string FileDataBase64 { get; set; }

    public string ContentType { get; set; }

    public string FileName { get; set; }

    public string FileType { get; set; }

    /// <summary>Folder under the upload root; {yyyy}, {MM} and {dd} become today's date.</summary>
    public string TargetPath { get; set; }
}

public class SysFileService : ITransient
{
    private readonly SqlSugarRepository<SysFile> _fileRep;
    private readonly IConfiguration _configuration;

    public SysFileService(SqlSugarRepository<SysFile> fileRep, IConfiguration configuration)
    {
        _fileRep = fileRep;
        _configuration = configuration;
    }

    /// <summary>Writes the decoded bytes under the "Upload:Path" folder and saves a SysFile row.</summary>
    public async Task<SysFile> UploadFileFromBase64(UploadFileFromBase64Input input)
    {
        var data = input.FileDataBase64;
        var contentType = input.ContentType;
        var comma = data.IndexOf(',');
        if (data.StartsWith("data:") && comma > 0)
        {
            contentType ??= data[5..comma].Split(';')[0];
            data = data[(comma + 1)..];
        }
        var bytes = Convert.FromBase64String(data);

        var now = DateTime.Now;
        var filePath = (input.TargetPath ?? "upload").Replace("{yyyy}", now.ToString("yyyy")).Replace("{MM}", now.ToString("MM")).Replace("{dd}", now.ToString("dd"));
        var suffix = Path.GetExtension(input.FileName ?? "");
        if (suffix == "" && contentType?.Contains('/') == true) suffix = "." + contentType.Split('/')[1];

        var file = new SysFile
        {
            Id = YitIdHelper.NextId(),
            BucketName = "Local",
            FileName = input.FileName,
            FileType = input.FileType,
            FilePath = filePath,
            Suffix = suffix,
            SizeKb = bytes.Length / 1024
        };
        file.Url = $"{filePath}/{file.Id}{suffix}";
        var folder = Path.Combine(_configuration["Upload:Path"] ?? "wwwroot", filePath);
        Directory.CreateDirectory(folder);
        await File.WriteAllBytesAsync(Path.Combine(folder, file.Id + suffix), bytes);
        await _fileRep.InsertAsync(file);
        return file;
    }
}
