namespace RenneVik.Earthwork;

/// <summary>
/// 土方模块常量
/// </summary>
public static class EarthworkConst
{
    /// <summary>
    /// CAP 消息主题，格式为 "RenneVik.Earthwork.{实体}:{操作}"
    /// </summary>
    public static class Cap
    {
        /// <summary>设置土方车</summary>
        public const string TOPIC_DumpTruck_Set = "RenneVik.Earthwork.DumpTruck:Set";

        /// <summary>同步土方车</summary>
        public const string TOPIC_DumpTruck_Sync = "RenneVik.Earthwork.DumpTruck:Sync";

        /// <summary>删除土方车</summary>
        public const string TOPIC_DumpTruck_Delete = "RenneVik.Earthwork.DumpTruck:Delete";

        /// <summary>获取车辆的最后位置（无消息体）</summary>
        public const string TOPIC_DumpTruck_LastPosition = "RenneVik.Earthwork.DumpTruck:LastPosition";

        /// <summary>解析土方运输轨迹记录（消息体为设备号）</summary>
        public const string TOPIC_HaulingLog_AnalyzeHauling = "RenneVik.Earthwork.HaulingLog:AnalyzeHauling";

        /// <summary>解析土方运输的运距/油耗</summary>
        public const string TOPIC_HaulingLog_AnalyzeOilManHourByTime = "RenneVik.Earthwork.HaulingLog:AnalyzeOilManHourByTime";

        /// <summary>设置土方运输日志</summary>
        public const string TOPIC_HaulingLog_Set = "RenneVik.Earthwork.HaulingLog:Set";

        /// <summary>同步土方运输日志</summary>
        public const string TOPIC_HaulingLog_Sync = "RenneVik.Earthwork.HaulingLog:Sync";

        /// <summary>删除土方运输日志</summary>
        public const string TOPIC_HaulingLog_Delete = "RenneVik.Earthwork.HaulingLog:Delete";

        /// <summary>根据车辆位置写入土方车工作日志</summary>
        public const string TOPIC_TruckLog_Write = "RenneVik.Earthwork.TruckLog:Write";

        /// <summary>解析设备的实时轨迹数据</summary>
        public const string TOPIC_VehicleTrackLog_AnalyzeVehicleTrackLog = "RenneVik.Earthwork.VehicleTrackLog:AnalyzeVehicleTrackLog";

        /// <summary>设置车辆行驶轨迹</summary>
        public const string TOPIC_VehicleTrackLog_Set = "RenneVik.Earthwork.VehicleTrackLog:Set";

        /// <summary>同步车辆行驶轨迹</summary>
        public const string TOPIC_VehicleTrackLog_Sync = "RenneVik.Earthwork.VehicleTrackLog:Sync";

        /// <summary>删除车辆行驶轨迹</summary>
        public const string TOPIC_VehicleTrackLog_Delete = "RenneVik.Earthwork.VehicleTrackLog:Delete";

        /// <summary>设置作业面</summary>
        public const string TOPIC_WorkArea_Set = "RenneVik.Earthwork.WorkArea:Set";

        /// <summary>同步作业面</summary>
        public const string TOPIC_WorkArea_Sync = "RenneVik.Earthwork.WorkArea:Sync";

        /// <summary>删除作业面</summary>
        public const string TOPIC_WorkArea_Delete = "RenneVik.Earthwork.WorkArea:Delete";

        /// <summary>同步作业面围栏到 GPS 平台（消息体为作业面 Id）</summary>
        public const string TOPIC_WorkArea_SyncGeoFence = "RenneVik.Earthwork.WorkArea:SyncGeoFence";

        /// <summary>更新作业面的外部关联 Id</summary>
        public const string TOPIC_WorkArea_UpdateOutId = "RenneVik.Earthwork.WorkArea:UpdateOutId";

        /// <summary>设置作业面关联业务类型</summary>
        public const string TOPIC_WorkAreaCategory_Set = "RenneVik.Earthwork.WorkAreaCategory:Set";

        /// <summary>同步作业面关联业务类型</summary>
        public const string TOPIC_WorkAreaCategory_Sync = "RenneVik.Earthwork.WorkAreaCategory:Sync";

        /// <summary>删除作业面关联业务类型</summary>
        public const string TOPIC_WorkAreaCategory_Delete = "RenneVik.Earthwork.WorkAreaCategory:Delete";

        /// <summary>刷新指定日期的区域统计（消息体为日期）</summary>
        public const string TOPIC_WorkAreaStats_Refresh = "RenneVik.Earthwork.WorkAreaStats:Refresh";

        /// <summary>设置区域统计</summary>
        public const string TOPIC_WorkAreaStats_Set = "RenneVik.Earthwork.WorkAreaStats:Set";

        /// <summary>同步区域统计</summary>
        public const string TOPIC_WorkAreaStats_Sync = "RenneVik.Earthwork.WorkAreaStats:Sync";

        /// <summary>删除区域统计</summary>
        public const string TOPIC_WorkAreaStats_Delete = "RenneVik.Earthwork.WorkAreaStats:Delete";

        /// <summary>
        /// GPS 平台（GPS51）相关主题
        /// </summary>
        public static class Gps51
        {
            /// <summary>获取设备的里程信息（无消息体）</summary>
            public const string TOPIC_DumpTruck_MileageDetail = "RenneVik.Earthwork.DumpTruck:MileageDetail";

            /// <summary>解析单台设备的里程信息</summary>
            public const string TOPIC_DumpTruck_AnalyzeMileageDetail = "RenneVik.Earthwork.DumpTruck:AnalyzeMileageDetail";
        }
    }
}
