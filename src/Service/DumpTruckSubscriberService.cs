/*
 * Connects the dump-truck CAP topics to IDumpTruckService. Each handler wraps one service call in
 * a delegate and runs it through the base class's ExecuteAsync, which supplies the service
 * instance. Set, sync and delete hand their payloads on; Set first maps ReceiveDumpTruckRequest to
 * SetDumpTruckRequest with Mapster. Mileage work runs in two steps: MileageDetail queries the
 * mileage details and republishes each item on the analyze topic, and AnalyzeMileageDetailAsync in
 * this same class consumes those items one at a time. The last-position and GPS-forward handlers
 * call the service directly.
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
using RenneVik.Attributes;
using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Request;


namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 土方车订阅服务类
    /// </summary>
    [Description("土方车订阅服务类")]
    [DisplayName("土方车订阅服务类")]
    public class DumpTruckSubscriberService : BaseCapSubscribe<IDumpTruckService>, IDumpTruckSubscriberService
    {
        /// <summary>
        /// Used only by MileageDetail to fan items out onto the analyze topic; no other handler
        /// here publishes anything.
        /// </summary>
        private readonly ICapPublisher _capPublisher;


        /// <summary>
        /// The scope factory goes to the base class, and the publisher is injected next to it so
        /// MileageDetail can emit follow-up messages.
        /// </summary>
        public DumpTruckSubscriberService(IServiceScopeFactory scopeFactory, ICapPublisher capPublisher) : base(scopeFactory)
        {
            _capPublisher = capPublisher;
        }

        /// <summary>
        /// 设置土方车
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_DumpTruck_Set)]
        [Description("设置土方车")]
        [Produces(typeof(ReceiveDumpTruckRequest))]
        public virtual Task SetAsync(ReceiveDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SetAsync(request.Adapt<SetDumpTruckRequest>(), cancellationToken));
        }

        /// <summary>
        /// 同步土方车
        /// </summary>
        [DisplayName("同步土方车")]
        [CapSubscribe(EarthworkConst.Cap.TOPIC_DumpTruck_Sync)]
        [Produces(typeof(SyncRequest<SetDumpTruckRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetDumpTruckRequest> request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
        }

        /// <summary>
        /// 删除土方车
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_DumpTruck_Delete)]
        [Description("删除土方车")]
        [Produces(typeof(KeyDumpTruckRequest))]
        public virtual Task DeleteAsync(KeyDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            //删除数据
            return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
        }

        /// <summary>
        /// 获取车辆得最后位置
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_DumpTruck_LastPosition)]
        [Description("获取车辆得最后位置")]
        public virtual Task LastPosition(CancellationToken cancellationToken = default)
        {
            // Takes no payload, so the message only triggers the service. The lambda returns the
            // service task directly, and the token is passed straight through.
            return ExecuteAsync(service => service.GetLastPositionAsync(cancellationToken));
        }

        /// <summary>
        /// 获取设备的里程信息
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.Gps51.TOPIC_DumpTruck_MileageDetail)]
        [Description("获取设备的里程信息")]
        public virtual async Task MileageDetail(CancellationToken cancellationToken = default)
        {

            //分析每天的数据
            await ExecuteAsync(async service =>
            {
                // The query runs inside the delegate, so it uses the service instance that
                // ExecuteAsync provides.
                var data = await service.QueryMileageDetailAsync(cancellationToken);
                if (!data.HasVal())
                {
                    // When HasVal reports no data there is nothing to analyze, so no message is
                    // published.
                    return;
                }
                // One message is sent per item, so 3 items give 3 separate messages. Each item is
                // then analyzed by its own AnalyzeMileageDetailAsync call rather than in one
                // batch.
                foreach (var item in data)
                {
                    // A null callbackName requests no reply topic. If the token cancels partway
                    // through the loop, items published on earlier iterations have already been
                    // sent.
                    await _capPublisher.PublishAsync(EarthworkConst.Cap.Gps51.TOPIC_DumpTruck_AnalyzeMileageDetail, item, callbackName: null, cancellationToken);
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// 解析设备的里程信息
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.Gps51.TOPIC_DumpTruck_AnalyzeMileageDetail)]
        [Description("解析设备的里程信息")]
        [Produces(typeof(AnalyzeMileageDetailResponse))]
        public virtual Task AnalyzeMileageDetailAsync(AnalyzeMileageDetailResponse request, CancellationToken cancellationToken = default)
        {
            // Consumes one item from the fan-out in MileageDetail and hands it to the service's
            // analysis; nothing further is published.
            return ExecuteAsync(async service =>
            {
                //分析数据
                await service.AnalyzeMileageDetailAsync(request, cancellationToken);

            });
        }

        /// <summary>
        /// 获取车辆得最后位置
        /// </summary>
        [CapSubscribe("RenneVik.Earthwork.DumpTruck:Gps51Forward")]
        [Description("获取车辆得最后位置")]
        [UnitOfWork]
        public virtual Task Receive51GpsForwardAsync(ForwardMessageRequest request, CancellationToken cancellationToken = default)
        {
            // Subscribes by a literal topic string rather than an EarthworkConst constant, so
            // publishers must use exactly this name. The lambda returns the service's result to
            // ExecuteAsync.
            return ExecuteAsync(async service =>
            {
                //分析数据
                return await service.Receive51GpsForwardAsync(request, cancellationToken);
            });
        }
    }
}
