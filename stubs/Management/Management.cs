// Stand-in for WMI (System.Management) where Mono has none: only what Vigia.GetTotalRamInMb
// uses. Win32_ComputerSystem's TotalPhysicalMemory is read from /proc/meminfo.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> propiedades;

        internal ManagementObject(Dictionary<string, object> propiedades)
        {
            this.propiedades = propiedades;
        }

        public object this[string propertyName] => propiedades[propertyName];
    }

    public class ManagementObjectSearcher
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public IEnumerable<ManagementObject> Get()
        {
            if (!query.QueryString.Trim().EndsWith("FROM Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(query.QueryString);
            }
            // MemTotal:       16316412 kB
            string memTotal = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            ulong kb = ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
            yield return new ManagementObject(new Dictionary<string, object> { ["TotalPhysicalMemory"] = kb * 1024 });
        }
    }
}
