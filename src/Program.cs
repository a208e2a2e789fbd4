/*
 * Composes the host. It registers data access, injectable services, cache, CAP messaging and the
 * GPS client, adds GeoJSON conversion and Mapster mappings, then creates missing tables before
 * serving requests.
 */
using NetTopologySuite.IO.Converters;
using RenneVik.CAP;
using RenneVik.Caching;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Service;

// 土方运输后端：MariaDB 业务数据、CAP（PostgreSQL 存储，Redis Streams 传输）、Redis 缓存、GPS 平台客户端
var builder = WebApplication.CreateBuilder(args);
// This assembly is scanned for services, CAP subscribers and [SysTable] entities.
var assembly = typeof(Program).Assembly;

builder.Services.AddSqlSugar(builder.Configuration.GetConnectionString("Default"));
builder.Services.AddInjectableServices(assembly);
builder.Services.AddEarthworkCache(builder.Configuration);
builder.Services.AddEarthworkCap(builder.Configuration, assembly);
builder.Services.AddGps51Client(builder.Configuration);
builder.Services.AddControllers()
    .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new GeoJsonConverterFactory()))
    .AddDynamicApiControllers();
// Mappings go on the global config so every later Adapt call uses them.
EarthworkMapping.Register(TypeAdapterConfig.GlobalSettings);

var app = builder.Build();
// Runs after Build because it needs the built provider, and before Run so that the tables exist
// when requests arrive.
app.Services.InitSysTables(assembly);
app.MapControllers();
app.Run();

/// <summary>
/// 程序入口（供测试宿主引用）
/// </summary>
public partial class Program { }
