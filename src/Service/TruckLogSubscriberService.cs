/*
 * Receives messages on the truck-log write topic and passes each SetTruckPositionRequest,
 * unchanged, to ITruckLogService.WriteAsync. The call goes through the base class's ExecuteAsync,
 * which hands the delegate a service of that type. The single handler publishes nothing itself.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using DotNetCore.CAP;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.Earthwork.Request;
using RenneVik.Request;


namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 土方车订阅服务类
    /// </summary>
    [Description("土方车订阅服务类")]
    [DisplayName("土方车订阅服务类")]
    public class TruckLogSubscriberService : BaseCapSubscribe<ITruckLogService>, ITruckLogSubscriberService
    {
        private readonly ICapPublisher _capPublisher;

        /// <summary>
        /// The scope factory is handed to the base class; the publisher is kept in a field.
        /// </summary>
        public TruckLogSubscriberService(IServiceScopeFactory scopeFactory, ICapPublisher capPublisher) : base(scopeFactory)
        {
            _capPublisher = capPublisher;
        }

        /// <summary>
        /// 设置土方车
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_TruckLog_Write)]
        [Description("设置土方车")]
        [Produces(typeof(SetTruckPositionRequest))]
        public virtual Task WriteAsync(SetTruckPositionRequest request, CancellationToken cancellationToken = default)
        {

            //设置数据
            return ExecuteAsync(async service => await service.WriteAsync(request, cancellationToken));
        }
    }
}
