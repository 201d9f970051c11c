// Stand-in for WMI (System.Management) off Windows: only the members LorneLix.ADandHardware.InfoHardware calls.
// It answers Win32_NetworkAdapterConfiguration, Win32_Processor and Win32_BIOS from /sys and /proc of this machine.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string clase;

        public ManagementObjectSearcher(string queryString)
        {
            int desde = queryString.ToUpperInvariant().LastIndexOf(" FROM ");
            clase = desde < 0 ? "" : queryString.Substring(desde + 6).Trim().Split(' ')[0];
        }

        public ManagementObjectCollection Get()
        {
            switch (clase.ToUpperInvariant())
            {
                case "WIN32_NETWORKADAPTERCONFIGURATION":
                    return new ManagementObjectCollection(AdaptadoresDeRed());
                case "WIN32_PROCESSOR":
                    return new ManagementObjectCollection(new[] { Procesador() });
                case "WIN32_BIOS":
                    return new ManagementObjectCollection(new[] { new ManagementObject(new PropertyData("SerialNumber", SerieBios())) });
                default:
                    return new ManagementObjectCollection(new ManagementObject[0]);
            }
        }

        private static IEnumerable<ManagementObject> AdaptadoresDeRed()
        {
            const string red = "/sys/class/net";
            if (!Directory.Exists(red))
                yield break;
            foreach (string interfaz in Directory.GetDirectories(red).OrderBy(d => d, StringComparer.Ordinal))
            {
                string mac = Leer(Path.Combine(interfaz, "address")).ToUpperInvariant();
                bool sinMac = mac.Length == 0 || mac.Trim('0', ':').Length == 0;
                yield return new ManagementObject(new PropertyData("MacAddress", sinMac ? null : mac));
            }
        }

        private static ManagementObject Procesador()
        {
            List<Dictionary<string, string>> cpus = new List<Dictionary<string, string>>();
            foreach (string linea in Leer("/proc/cpuinfo").Split('\n'))
            {
                int dosPuntos = linea.IndexOf(':');
                if (linea.StartsWith("processor") || cpus.Count == 0)
                    cpus.Add(new Dictionary<string, string>());
                if (dosPuntos > 0)
                    cpus[cpus.Count - 1][linea.Substring(0, dosPuntos).Trim()] = linea.Substring(dosPuntos + 1).Trim();
            }
            Dictionary<string, string> cpu = cpus.FirstOrDefault(c => c.ContainsKey("processor")) ?? new Dictionary<string, string>();

            uint firma;
            if (cpu.ContainsKey("cpu family"))
            {
                // x86: la firma de CPUID (familia, modelo, stepping)
                uint familia = Numero(cpu, "cpu family"), modelo = Numero(cpu, "model"), paso = Numero(cpu, "stepping");
                uint familiaBase = Math.Min(familia, 15u);
                firma = paso | (modelo & 0xF) << 4 | familiaBase << 8 | (modelo >> 4) << 16 | (familia - familiaBase) << 20;
            }
            else
            {
                // Arm: el registro MIDR (fabricante, variante, arquitectura, parte, revision)
                firma = Numero(cpu, "CPU implementer") << 24 | Numero(cpu, "CPU variant") << 20 | 0xFu << 16
                        | Numero(cpu, "CPU part") << 4 | Numero(cpu, "CPU revision");
            }

            int nucleos = cpus.Where(c => c.ContainsKey("core id"))
                              .Select(c => (c.ContainsKey("physical id") ? c["physical id"] : "") + "|" + c["core id"])
                              .Distinct().Count();
            if (nucleos == 0)
                nucleos = Math.Max(cpus.Count(c => c.ContainsKey("processor")), 1);

            return new ManagementObject(new PropertyData("ProcessorId", firma.ToString("X8")),
                                        new PropertyData("NumberOfCores", (uint)nucleos));
        }

        private static string SerieBios()
        {
            // Como WMI en una maquina virtual: null cuando la maquina no da numero de serie
            string serie = Leer("/sys/class/dmi/id/product_serial");
            serie = serie.Length > 0 ? serie : Leer("/proc/device-tree/serial-number");
            return serie.Length > 0 ? serie : null;
        }

        private static uint Numero(Dictionary<string, string> cpu, string nombre)
        {
            string valor;
            if (!cpu.TryGetValue(nombre, out valor))
                return 0;
            return valor.StartsWith("0x") ? Convert.ToUInt32(valor.Substring(2), 16) : uint.Parse(valor);
        }

        private static string Leer(string ruta)
        {
            try
            {
                return File.Exists(ruta) ? File.ReadAllText(ruta).Trim().Trim('\0') : "";
            }
            catch (IOException)
            {
                return "";
            }
            catch (UnauthorizedAccessException)
            {
                return "";
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objetos;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objetos)
        {
            this.objetos = objetos.ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return objetos.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal ManagementObject(params PropertyData[] propiedades)
        {
            Properties = new PropertyDataCollection(propiedades);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName]
        {
            get { return Properties.First(p => p.Name == propertyName).Value; }
        }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> propiedades;

        internal PropertyDataCollection(IEnumerable<PropertyData> propiedades)
        {
            this.propiedades = propiedades.ToList();
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return propiedades.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }
}
