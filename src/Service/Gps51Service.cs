using System;
using System.ComponentModel;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Mvc;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Gps51.Response;


namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// GPS 数据接收控制器
    /// </summary>
    [Description("GPS 数据接收控制器")]
    [ApiDescriptionSettings(nameof(Module.Earthwork), Module = "earthwork")]
    [DisplayName("GPS 数据接收控制器")]
    public class Gps51Service : BaseGps51Service, IDynamicApiController, ITransient
    {
        /// <summary>
        /// 初始化默
        /// </summary>
        public Gps51Service(IServiceProvider provider) : base(provider) { }

    }
}
