using Lanvirex.Application.SeedData;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddInject(builder.Configuration, typeof(Program).Assembly);
builder.Services.AddSqlSugar(typeof(Program).Assembly);
builder.Services.AddQmCustomSeedData();
builder.Services.AddStkCustomSeedData();

var app = builder.Build();
// Uploaded files (Upload:Path) are served at the site root, as the paths the desk hands back.
var uploadPath = Directory.CreateDirectory(app.Configuration["Upload:Path"] ?? "wwwroot").FullName;
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(uploadPath) });
app.UseInject();
app.Run();

public partial class Program
{
}
