// Replacement for Admin.NET.Core's SqlSugar setup: connection options from appsettings, the
// repository, paged lists, and CodeFirst tables at start.
using System.Reflection;
using Furion;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using Yitter.IdGenerator;

namespace Admin.NET.Core;

public class DbConnectionOptions
{
    public List<DbConnectionConfig> ConnectionConfigs { get; set; } = new();
}

public class DbConnectionConfig
{
    public string ConfigId { get; set; }

    public DbType DbType { get; set; }

    public string ConnectionString { get; set; }

    public DbSettings DbSettings { get; set; } = new();
}

public class DbSettings
{
    /// <summary>Whether the tables are made from the entities at start.</summary>
    public bool EnableInitDb { get; set; }
}

/// <summary>A repository of one entity over the shared SqlSugarScope.</summary>
public class SqlSugarRepository<T> : SimpleClient<T> where T : class, new()
{
    public SqlSugarRepository(ISqlSugarClient context) : base(context)
    {
        RootContext = context;
    }

    /// <summary>The SqlSugarScope itself, for units of work.</summary>
    public ISqlSugarClient RootContext { get; }
}

public class SqlSugarPagedList<T>
{
    public int Page { get; set; }

    public int PageSize { get; set; }

    public int Total { get; set; }

    public int TotalPages { get; set; }

    public List<T> Items { get; set; }
}

public static class SqlSugarSetup
{
    public static async Task<SqlSugarPagedList<T>> ToPagedListAsync<T>(this ISugarQueryable<T> query, int page, int pageSize)
    {
        RefAsync<int> total = 0;
        var items = await query.ToPageListAsync(page, pageSize, total);
        return new SqlSugarPagedList<T>
        {
            Page = page,
            PageSize = pageSize,
            Total = total,
            TotalPages = pageSize > 0 ? (total + pageSize - 1) / pageSize : 0,
            Items = items
        };
    }

    /// <summary>Registers the SqlSugarScope and the repositories; makes the tables of every [SugarTable] class when EnableInitDb.</summary>
    public static IServiceCollection AddSqlSugar(this IServiceCollection services, params Assembly[] assemblies)
    {
        YitIdHelper.SetIdGenerator(new IdGeneratorOptions(1));
        var configs = App.GetOptions<DbConnectionOptions>().ConnectionConfigs;
        var db = new SqlSugarScope(configs.Select(c => new ConnectionConfig
        {
            ConfigId = c.ConfigId,
            DbType = c.DbType,
            ConnectionString = c.ConnectionString,
            IsAutoCloseConnection = true,
            InitKeyType = InitKeyType.Attribute,
            ConfigureExternalServices = new ConfigureExternalServices
            {
                EntityService = (_, column) =>
                {
                    if (!column.IsPrimarykey) column.IsNullable = true;
                }
            }
        }).ToList(), client =>
        {
            client.Aop.DataExecuting = (value, info) =>
            {
                // This stub touches only object inserts: a zero long key gets a new Id and an
                // unset CreateTime gets the current time. Admin.NET's own hook also fills creator
                // and tenant fields and stamps update fields on object updates.
                if (info.OperationType != DataFilterType.InsertByObject) return;
                if (info.EntityColumnInfo.IsPrimarykey && info.EntityColumnInfo.PropertyInfo.PropertyType == typeof(long) && (long)value == 0)
                    info.SetValue(YitIdHelper.NextId());
                if (info.PropertyName == "CreateTime" && value is null or DateTime { Ticks: 0 })
                    info.SetValue(DateTime.Now);
            };
        });
        services.AddSingleton<ISqlSugarClient>(db);
        services.AddTransient(typeof(SqlSugarRepository<>));

        var entityTypes = assemblies.Append(typeof(SqlSugarSetup).Assembly).SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SugarTable), false)).ToArray();
        foreach (var config in configs.Where(c => c.DbSettings.EnableInitDb))
            db.GetConnectionScope(config.ConfigId).CodeFirst.InitTables(entityTypes);
        return services;
    }
}
