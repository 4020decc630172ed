// Users: InvertoryPanel only, which has no markup and no caller: only the members it names, so that it compiles.
namespace Leader.Services
{
    public class TeaShopContext
    {
        /// <summary>
        /// The remaining stock of each device from the last sync; null until a sync has run.
        /// </summary>
        public IList<Leader.Robotic.Common.DeviceRemainStatus> SyncRemainQuery { get; set; }
    }
}

namespace Leader.Robotic.Common
{
    public class StockInfo
    {
    }

    public class DeviceRemainStatus
    {
    }
}
