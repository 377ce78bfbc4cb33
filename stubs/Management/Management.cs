// Stand-in for WMI (System.Management) where Mono has none: only what Vigia.GetTotalRamInMb
// uses. Win32_ComputerSystem's TotalPhysicalMemory is read from /proc/meminfo.
using System.Collections;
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

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objetos;

        internal ManagementObjectCollection(List<ManagementObject> objetos)
        {
            this.objetos = objetos;
        }

        public IEnumerator GetEnumerator() => objetos.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            // Any class other than Win32_ComputerSystem throws NotSupportedException in this stub,
            // unlike WMI, which runs any WQL query. The selected property list is also ignored:
            // only TotalPhysicalMemory is returned.
            if (!query.QueryString.Trim().EndsWith("FROM Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(query.QueryString);
            }
            // MemTotal:       16316412 kB
            string memTotal = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            ulong kb = ulong.Parse(memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
            return new ManagementObjectCollection(new List<ManagementObject> { new ManagementObject(new Dictionary<string, object> { ["TotalPhysicalMemory"] = kb * 1024 }) });
        }

        public void Dispose()
        {
        }
    }
}
