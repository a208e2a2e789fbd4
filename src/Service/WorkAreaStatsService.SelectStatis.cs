/*
 * Builds a summary for one work area. It first reads the area's categories, leaving out
 * lubrication, then its statistics rows, filtered by a date range or a month. From these it sums
 * the overall totals, per-date oil and volume series, and volume per category. When no statistics
 * match, the category list still comes back with its volumes unset.
 */
using System.ComponentModel;
using Mapster;
using Microsoft.AspNetCore.Mvc;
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
    
    [DisplayName("获取指定作业区域的统计信息")]
    [ApiDescriptionSettings(Name = "WorkAreaStat")]
    [HttpPost]
    [NonAction]
    public async Task<WorkAreaSumStatResponse> GetWorkAreaStatAsync(DateFilterRequest request, CancellationToken cancellationToken = default)
    {
        if (request.HasVal() && request.WorkAreaId > 0)
        {
            // 类型选取判断
            var _categorys = await _categoryRepository.AsQueryable().Where(g => g.WAId == request.WorkAreaId && g.Category != WorkAreaCategory.Lubrication).Select(g => new ValueText<WorkAreaCategory, decimal> { Value = g.Category }).ToListAsync(cancellationToken);
            if (!_categorys.HasVal()) throw Oops.Oh(ErrorCode.D2024);

            // 根据包含的作业区域类型获取统计
            var _statis = await _repository.AsQueryable()
                .Where(g => g.WAId == request.WorkAreaId)
                .WhereIF(request.Type == (int)DateFilterType.日期筛选 && request.MinDate.HasValue && request.MaxDate.HasValue, g => g.StatDate.Date >= request.MinDate.Value.Date && g.StatDate.Date <= request.MaxDate.Value.Date)
                .WhereIF(request.Type == (int)DateFilterType.月筛选 && request.MinDate.HasValue, g => g.StatDate.ToString("yyyyMM") == request.MinDate.Value.ToString("yyyyMM"))
                .ToListAsync(cancellationToken);

            WorkAreaSumStatResponse response = new WorkAreaSumStatResponse { CategoryVolume = _categorys };

            if (!_statis.HasVal()) return response;

            response.SiftNum = _statis.Sum(f => f.SiftNum);
            response.TotalMileage = _statis.Sum(f => f.TotalMileage);
            response.Totaloil = _statis.Sum(f => f.Totaloil);
            // 油量明细
            response.OilItems = _statis.GroupBy(g => g.StatDate).Select(group => new ValueText<DateTime, decimal> { Value = group.Key, Text = group.Sum(f => f.Totaloil) });
            // 体积明细
            response.VolumeItems = _statis.GroupBy(g => g.StatDate).Select(group => new ValueText<DateTime, decimal> { Value = group.Key, Text = group.Sum(f => f.TotalVolume) });
            // Only categories listed for the area get a volume entry. Rows of another category
            // still count toward the totals above, and a listed category with no rows gets a sum
            // of 0.
            foreach (var item in response.CategoryVolume)
            {
                item.Text = _statis.Where(f => f.Category == item.Value).Sum(f => f.TotalVolume);
            }
            return response;
        }
        else
        {
            throw Oops.Oh(ErrorCode.D1400);
        }
    }
}
