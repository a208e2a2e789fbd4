/*
 * Rebuilds daily per-area statistics from the hauling logs of one calendar day. RefreshAsync loads
 * the logs and InsertOrUpdateAsync folds them into three groupings: every log by its loading area,
 * first-haul logs by unloading area, and back-haul logs by unloading area. The rows are then
 * upserted, matched on date, area and category. Rerunning the same day overwrites the totals of
 * matching rows instead of adding duplicates.
 */
using System.ComponentModel;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Furion.DynamicApiController;
using Furion.DependencyInjection;
using Furion.FriendlyException;
using RenneVik.Enums;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Earthwork.Service;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Request;
using SqlSugar;
using WorkAreaCategory = RenneVik.Enums.WorkAreaCategory;

namespace RenneVik.Earthwork.Service;

public partial class WorkAreaStatsService
{
    [DisplayName("刷新指定日期的区域统计数据")]
    [ApiDescriptionSettings(Name = "Refresh")]
    [HttpGet]
    [ApiExplorerSettings(IgnoreApi = true)]
    public async Task<bool> RefreshAsync([FromQuery] DateTime date, CancellationToken cancellationToken = default)
    {
        // The log repository is resolved from the service provider per call. Comparing only the
        // date parts means every log created at any time on that day is included.
        var logs = await _provider.GetService<ISqlSugarRepository<HaulingLog>>()
            .AsQueryable().Where(x => x.CreateTime.Date == date.Date)
            .ToListAsync(cancellationToken);
        return await InsertOrUpdateAsync(logs, cancellationToken);
    }

    private async Task<bool> InsertOrUpdateAsync(List<HaulingLog> items, CancellationToken cancellationToken = default)
    {
        // With no logs nothing is written and true is returned, so existing rows for that day stay
        // as they were.
        if (items.IsEmpty()) return true;

        // The first log's date is used for every row; this holds because RefreshAsync filters all
        // logs to a single day.
        DateTime statDate = items.FirstOrDefault().CreateTime.Date;
        List<WorkAreaStats> entities = new List<WorkAreaStats>();
        // 电铲区域
        entities.AddRange(
            items.GroupBy(it => it.UpAreaId).Select(g => new WorkAreaStats
            {
                WAId = g.Key,
                StatDate = statDate,
                // 电铲区域
                Category = WorkAreaCategory.Bulk,
                TotalVolume = g.Sum(s => s.Volume),
                TotalMileage = g.Sum(s => s.Distance),
                Totaloil = g.Sum(s => s.Totaloil),
            })
        );
        // 排土区域
        entities.AddRange(
            items.Where(it => it.Category == TransportCategory.FirstHaul)
                .GroupBy(it => it.DownAreaId).Select(g => new WorkAreaStats
                {
                    WAId = g.Key,
                    StatDate = statDate,
                    // 排土区域
                    Category = WorkAreaCategory.FirstHaul,
                    TotalVolume = g.Sum(s => s.Volume),
                    TotalMileage = g.Sum(s => s.Distance),
                    Totaloil = g.Sum(s => s.Totaloil),
                })
        );
        // 装载区域
        entities.AddRange(
            items.Where(it => it.Category == TransportCategory.BackHaul).GroupBy(it => it.DownAreaId)
                .Select(g => new WorkAreaStats
                {
                    WAId = g.Key,
                    StatDate = statDate,
                    Category = WorkAreaCategory.BackHaul,
                    TotalVolume = g.Sum(s => s.Volume),
                    TotalMileage = g.Sum(s => s.Distance),
                    Totaloil = g.Sum(s => s.Totaloil),
                }
            )
        );

        bool result = false;
        if (entities.HasVal())
        {
            try
            {
                // Storageable sorts the entities into inserts and updates by matching existing
                // rows on StatDate, WAId and Category. Matched rows then have their totals
                // replaced, not added to.
                var storage = _repository.Context.Storageable(entities)
                    .WhereColumns(it => new
                    {
                        it.StatDate,
                        it.WAId,
                        it.Category
                    })
                    .ToStorage();
                await storage.AsInsertable.ExecuteCommandAsync(cancellationToken);
                await storage.AsUpdateable.ExecuteCommandAsync(cancellationToken);

                result = true;
            }
            catch (Exception ex)
            {
                // Any storage error is rethrown as a friendly exception carrying the message, so
                // this method never returns false.
                throw Oops.Oh(ErrorCode.D1059, "刷新区域统计数据失败：" + ex.Message);
            }
        }
        else
            result = true;
        return result;
    }
}
