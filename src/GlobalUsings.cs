// Namespaces that TruckLogService.cs and WorkAreaCategoryService.cs use without importing them,
// and the framework namespaces that every service file relies on.
global using System.ComponentModel;
global using Furion.DependencyInjection;
global using Furion.DynamicApiController;
global using Furion.FriendlyException;
global using Mapster;
global using Microsoft.AspNetCore.Mvc;
global using NetTopologySuite.Geometries;
global using SqlSugar;
global using RenneVik.Abstractions;
global using RenneVik.DataAccess.SqlSugar;
global using RenneVik.Earthwork.DataEntity;
global using RenneVik.Earthwork.Request;
global using RenneVik.Earthwork.Response;
global using RenneVik.Earthwork.Service.Service.Abstraction;
global using RenneVik.Enums;
global using RenneVik.Localization;
global using RenneVik.Request;
global using RenneVik.Service;
global using static RenneVik.CAP.MessageCenter;
global using MessageCenter = RenneVik.CAP.MessageCenter;
