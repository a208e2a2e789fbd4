/*
 * Forms the front of a chain of CAP messages for vehicle tracks on IVehicleTrackLogService.
 * GetVehicleTrackLogAsync fetches track responses and publishes each one on the analyze topic.
 * AnalyzeVehicleTrackLogAsync analyzes one response; if the service returns a non-empty device id,
 * it publishes that id on the hauling-analysis topic that HaulingLogSubscriberService subscribes
 * to. Set, sync and delete forward their payloads unchanged through ExecuteAsync.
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
    /// 车辆行驶轨迹订阅服务类
    /// </summary>
    [Description("车辆行驶轨迹订阅服务类")]
    [DisplayName("车辆行驶轨迹订阅服务类")]
    public class VehicleTrackLogSubscriberService : BaseCapSubscribe<IVehicleTrackLogService>, IVehicleTrackLogSubscriberService
    {
        /// <summary>
        /// Shared by the two chained handlers to pass work on to the next topic; assigned in the
        /// constructor below.
        /// </summary>
        private readonly ICapPublisher _capPublisher;

        /// <summary>
        /// 获取设备的实时数据
        /// </summary>
        [CapSubscribe("RenneVik.Earthwork.VehicleTrackLog:VehicleTrackLog")]
        [Description("获取设备的实时数据")]
        [DisplayName("获取设备的实时数据")]
        public virtual async Task GetVehicleTrackLogAsync(CancellationToken cancellationToken = default)
        {
            //保存数据
            await ExecuteAsync(async service =>
            {
                // Triggered with no payload on a literal topic name, so what gets fetched is
                // decided entirely inside the service call.
                var responses = await service.GetVehicleTrackLogAsync(cancellationToken);
                if (!responses.HasVal())
                {
                    // No responses, so nothing is published and the chain does not start.
                    return;
                }
                //发送消息
                foreach (var response in responses)
                {
                    // One message is sent per response, so five responses give five separate
                    // AnalyzeVehicleTrackLogAsync runs.
                    await _capPublisher.PublishAsync(EarthworkConst.Cap.TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog, response, callbackName: null, cancellationToken);
                }
            });
        }

        /// <summary>
        /// 解析设备的实时数据
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog)]
        [Description("获取设备的实时数据")]
        public virtual async Task AnalyzeVehicleTrackLogAsync(AnalyzeVehicleTrackLogResponse request, CancellationToken cancellationToken = default)
        {
            //保存数据
            await ExecuteAsync(async service =>
            {
                // The service returns a device id for the analyzed response, and that id becomes
                // the body of the hauling-analysis message.
                var deviceId = await service.AnalyzeVehicleTrackLogAsync(request, cancellationToken);
                if (deviceId.IsEmpty())
                {
                    // An empty id means there is nothing to hand on, so the chain stops here and
                    // no hauling analysis is triggered.
                    return;
                }

                //发送消息
                await _capPublisher.PublishAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeHauling, deviceId, callbackName: null, cancellationToken);
            });
        }


        /// <inheritdoc />
        public VehicleTrackLogSubscriberService(IServiceScopeFactory scopeFactory, ICapPublisher capPublisher) : base(scopeFactory)
        {
            _capPublisher = capPublisher;
        }

        /// <summary>
        /// 设置车辆行驶轨迹
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_VehicleTrackLog_Set)]
        [Description("设置车辆行驶轨迹")]
        [Produces(typeof(SetVehicleTrackLogRequest))]
        public virtual Task SetAsync(SetVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SetAsync(request, cancellationToken));
        }

        /// <summary>
        /// 同步车辆行驶轨迹
        /// </summary>
        [DisplayName("同步车辆行驶轨迹")]
        [CapSubscribe(EarthworkConst.Cap.TOPIC_VehicleTrackLog_Sync)]
        [Produces(typeof(SyncRequest<SetVehicleTrackLogRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetVehicleTrackLogRequest> request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
        }

        /// <summary>
        /// 删除车辆行驶轨迹
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_VehicleTrackLog_Delete)]
        [Description("删除车辆行驶轨迹")]
        [Produces(typeof(KeyVehicleTrackLogRequest))]
        public virtual Task DeleteAsync(KeyVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
        {
            //删除数据
            return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
        }
    }
}
