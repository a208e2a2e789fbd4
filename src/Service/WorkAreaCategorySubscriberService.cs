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
    /// 作业面关联业务类型订阅服务类
    /// </summary>
    [Description("作业面关联业务类型订阅服务类")]
    [DisplayName("作业面关联业务类型订阅服务类")]
    public class WorkAreaCategorySubscriberService : BaseCapSubscribe<IWorkAreaCategoryService>, IWorkAreaCategorySubscriberService
    {
        /// <inheritdoc />
        public WorkAreaCategorySubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 设置作业面关联业务类型
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Set)]
        [Description("设置作业面关联业务类型")]
        [Produces(typeof(SetWorkAreaCategoryRequest))]
        public virtual Task SetAsync(SetWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SetAsync(request, cancellationToken));
        }

        /// <summary>
        /// 同步作业面关联业务类型
        /// </summary>
        [DisplayName("同步作业面关联业务类型")]
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Sync)]
        [Produces(typeof(SyncRequest<SetWorkAreaCategoryRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetWorkAreaCategoryRequest> request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
        }

        /// <summary>
        /// 删除作业面关联业务类型
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_WorkAreaCategory_Delete)]
        [Description("删除作业面关联业务类型")]
        [Produces(typeof(KeyWorkAreaCategoryRequest))]
        public virtual Task DeleteAsync(KeyWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
        {
            //删除数据
            return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
        }
    }
}
