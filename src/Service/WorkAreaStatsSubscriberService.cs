/*
 * Connects the work-area statistics CAP topics to IWorkAreaStatsService. Each handler hands its
 * payload unchanged to the matching service method through the base class's ExecuteAsync. Refresh
 * carries only a DateTime as its message body, while set, sync and delete carry request objects.
 * No handler publishes follow-up messages, so the constructor takes only the scope factory.
 */
using DotNetCore.CAP;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.Abstractions;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 区域统计订阅服务类
    /// </summary>
    [Description("区域统计订阅服务类")]
    [DisplayName("区域统计订阅服务类")]
    public class WorkAreaStatsSubscriberService : BaseCapSubscribe<IWorkAreaStatsService>, IWorkAreaStatsSubscriberService
    {
        /// <summary>
        /// 刷新指定日期的区域统计数据
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaStats_Refresh)]
        [Description("刷新指定日期的区域统计数据")]
        [Produces(typeof(DateTime))]
        public virtual Task RefreshAsync(DateTime date, CancellationToken cancellationToken = default)
        {
            // The message body is just the date to refresh. It reaches the service's RefreshAsync
            // without any check or adjustment in this handler, so a message that arrives twice
            // refreshes twice.
            return ExecuteAsync(async service => await service.RefreshAsync(date, cancellationToken));
        }


        /// <inheritdoc />
        public WorkAreaStatsSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 设置区域统计
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaStats_Set)]
        [Description("设置区域统计")]
        [Produces(typeof(SetWorkAreaStatsRequest))]
        public virtual Task SetAsync(SetWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SetAsync(request, cancellationToken));
        }

        /// <summary>
        /// 同步区域统计
        /// </summary>
        [DisplayName("同步区域统计")]
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaStats_Sync)]
        [Produces(typeof(SyncRequest<SetWorkAreaStatsRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetWorkAreaStatsRequest> request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
        }

        /// <summary>
        /// 删除区域统计
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaStats_Delete)]
        [Description("删除区域统计")]
        [Produces(typeof(KeyWorkAreaStatsRequest))]
        public virtual Task DeleteAsync(KeyWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
        {
            //删除数据
            return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
        }
    }
}
