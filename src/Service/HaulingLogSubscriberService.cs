/*
 * Turns a device id into hauling records, and those into distance and fuel analysis, in two CAP
 * steps on IHaulingLogService. AnalyzeHaulingAsync receives the device id that
 * VehicleTrackLogSubscriberService publishes and asks the service for hauling responses. It
 * republishes only the responses whose times are in order, on the oil/man-hour topic.
 * AnalyzeOilManHourByTimeAsync in this class consumes that topic. Set, sync and delete simply
 * forward their payloads to the service through ExecuteAsync.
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
    /// 土方运输日志订阅服务类
    /// </summary>
    [Description("土方运输日志订阅服务类")]
    [DisplayName("土方运输日志订阅服务类")]
    public class HaulingLogSubscriberService : BaseCapSubscribe<IHaulingLogService>, IHaulingLogSubscriberService
    {
        /// <summary>
        /// Needed only by AnalyzeHaulingAsync to forward the qualifying responses; it is assigned
        /// in the constructor further down.
        /// </summary>
        private readonly ICapPublisher _capPublisher;

        /// <summary>
        /// 解析土方运输轨迹记录
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeHauling)]
        [Description("解析土方运输轨迹记录")]
        [Produces(typeof(string))]
        public virtual async Task AnalyzeHaulingAsync(string deviceId, CancellationToken cancellationToken = default)
        {
            //保存数据
            await ExecuteAsync(async service =>
            {
                // The device id is the whole message body, as published by the vehicle-track
                // analysis step.
                var responses = await service.AnalyzeHaulingAsync(deviceId, cancellationToken);
                // An empty or missing result publishes nothing.
                if (responses.HasVal())
                {
                    //发送消息
                    foreach (var response in responses)
                    {
                        // A response is forwarded only when UpInTime is strictly earlier than
                        // DownOutTime. For example, up-in at minute 10 and down-out at minute 35
                        // passes; equal times, or a down-out before the up-in, are dropped without
                        // any message.
                        if (response.UpInTime < response.DownOutTime)
                        {
                            // Each passing response becomes its own message, so
                            // AnalyzeOilManHourByTimeAsync handles them one by one, with no reply
                            // topic requested.
                            await _capPublisher.PublishAsync(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeOilManHourByTime, response, callbackName: null, cancellationToken);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 解析土方运输的运距/油耗
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_HaulingLog_AnalyzeOilManHourByTime)]
        [Description("解析土方运输的运距/油耗")]
        [Produces(typeof(AnalyzeHaulingLogResponse))]
        public virtual Task AnalyzeOilManHourByTimeAsync(AnalyzeHaulingLogResponse request, CancellationToken cancellationToken = default)
        {
            // Receives a single response published by AnalyzeHaulingAsync and passes it straight
            // to the service, returning the service task without an extra async wrapper.
            return ExecuteAsync(service => service.AnalyzeOilManHourByTimeAsync(request, cancellationToken));
        }



        /// <inheritdoc />
        public HaulingLogSubscriberService(IServiceScopeFactory scopeFactory, ICapPublisher capPublisher) : base(scopeFactory)
        {
            _capPublisher = capPublisher;
        }

        /// <summary>
        /// 设置土方运输日志
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_HaulingLog_Set)]
        [Description("设置土方运输日志")]
        [Produces(typeof(SetHaulingLogRequest))]
        public virtual Task SetAsync(SetHaulingLogRequest request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SetAsync(request, cancellationToken));
        }

        /// <summary>
        /// 同步土方运输日志
        /// </summary>
        [DisplayName("同步土方运输日志")]
        [CapSubscribe(EarthworkConst.Cap.TOPIC_HaulingLog_Sync)]
        [Produces(typeof(SyncRequest<SetHaulingLogRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetHaulingLogRequest> request, CancellationToken cancellationToken = default)
        {
            //设置数据
            return ExecuteAsync(async service => await service.SyncAsync(request, cancellationToken));
        }

        /// <summary>
        /// 删除土方运输日志
        /// </summary>
        [CapSubscribe(EarthworkConst.Cap.TOPIC_HaulingLog_Delete)]
        [Description("删除土方运输日志")]
        [Produces(typeof(KeyHaulingLogRequest))]
        public virtual Task DeleteAsync(KeyHaulingLogRequest request, CancellationToken cancellationToken = default)
        {
            //删除数据
            return ExecuteAsync(async service => await service.DeleteAsync(request, cancellationToken));
        }
    }
}
