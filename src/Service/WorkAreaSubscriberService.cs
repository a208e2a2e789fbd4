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
    /// 作业面管理订阅服务类
    /// </summary>
    [Description("作业面管理订阅服务类")]
    [DisplayName("作业面管理订阅服务类")]
    public class WorkAreaSubscriberService : BaseCapSubscribe<IWorkAreaService>, IWorkAreaSubscriberService
    {
        /// <summary>
        /// 同步地理围栏信息到第三方平台
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkArea_SyncGeoFence)]
        [Description("同步地理围栏信息到第三方平台")]
        [Produces(typeof(long))]
        public virtual Task SyncGeoFenceAsync(long id, CancellationToken cancellationToken = default)
        {
            //同步数据
            return ExecuteAsync(async service => await service.SyncGeoFenceAsync(id, cancellationToken));
        }

        /// <summary>
        /// 更新工作区域的外部关联ID（OutId）
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkArea_UpdateOutId)]
        [Description("更新工作区域的外部关联ID（OutId）")]
        [Produces(typeof(long))]
        public virtual Task UpdateOutIdAsync(KeyValue<long, int> item, CancellationToken cancellationToken = default)
        {
            //同步数据
            return ExecuteAsync(async service => await service.UpdateOutIdAsync(item, cancellationToken));
        }

        /// <inheritdoc />
        public WorkAreaSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 设置作业面管理
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkArea_Set)]
        [Description("设置作业面管理")]
        [Produces(typeof(SetWorkAreaRequest))]
        public virtual Task SetAsync(SetWorkAreaRequest request, CancellationToken cancellationToken = default)
		{
			//设置数据
			return ExecuteAsync(async service => await service.SetAsync(request, cancellationToken));
		}

		/// <summary>
		/// 同步作业面管理
		/// </summary>
		[DisplayName("同步作业面管理")]
		[CapSubscribe(EarthworkConst.Cap.TOPIC_WorkArea_Sync)]
		[Produces(typeof(SyncRequest<SetWorkAreaRequest>))]
		public virtual Task SyncAsync(SyncRequest<SetWorkAreaRequest> request, CancellationToken cancellationToken = default)
		{
			//设置数据
			return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
		}

		/// <summary>
		/// 删除作业面管理
		/// </summary>
		[CapSubscribe(EarthworkConst.Cap.TOPIC_WorkArea_Delete)]
		[Description("删除作业面管理")]
		[Produces(typeof(KeyWorkAreaRequest))]
		public virtual Task DeleteAsync(KeyWorkAreaRequest request, CancellationToken cancellationToken = default)
		{
			//删除数据
			return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
		}
	}
}
