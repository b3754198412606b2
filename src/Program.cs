using Lanvirex.Application.SeedData;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddInject(builder.Configuration, typeof(Program).Assembly);
builder.Services.AddSqlSugar(typeof(Program).Assembly);
builder.Services.AddQmCustomSeedData();
builder.Services.AddStkCustomSeedData();

var app = builder.Build();
app.UseInject();
app.Run();

public partial class Program
{
}
