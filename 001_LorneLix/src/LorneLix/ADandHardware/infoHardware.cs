using System;
using System.Management;
using System.Net;

namespace LorneLix.ADandHardware
{
    public class InfoHardware
    {
        ManagementObjectSearcher query;
        ManagementObjectCollection queryCollection;
        private string rvz = "";

        public string rGetInfoStandarPC()
        {
            return rvz = MacAddress() + "/" + ProssID() + "/" + SerialBIOS();
        }

        public string rGetInfoStandarPCV3()
        {
            return rvz = ProssID() + "/" + SerialBIOS();
        }

        public string rGetInfoStandarUser()
        {
            return rvz = rGetNombreUsuario() + "/" + rGetNombreDominio() + "/" + rGetNombreDelSistema();
        }

        public string rGetNoCores()
        {
           
            return NoCores();
        }

        public string rGetNombreDelSistemaNetBios()
        {
            return Environment.MachineName;
        }

        public string rGetVersionOS()
        {
            return  Environment.OSVersion.VersionString;
        }

        public string rGetNombreUsuario()
        {
            return Environment.UserName;
        }

        public string rGetNombreDominio()
        {
            return Environment.UserDomainName;
        }

        public string rGetNombreDelSistema()
        {
            return Dns.GetHostName();
        }

        string MacAddress()
        {
            query = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration");
            queryCollection = query.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                if (mo["MacAddress"] != null)
                {
                    return mo["MacAddress"].ToString();
                }
            }
            return "";
        }

        public string ProssID()
        {
            query = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
            queryCollection = query.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                foreach (PropertyData property in mo.Properties)
                {
                    if (property.Name == "ProcessorId")
                    {
                        return Convert.ToString(property.Value);
                    }
                }
            }
            return "";
        }

        public string SerialBIOS()
        {
            query = new ManagementObjectSearcher("SELECT * FROM Win32_BIOS");
            queryCollection = query.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                foreach (PropertyData property in mo.Properties)
                {
                    if (property.Name == "SerialNumber")
                    {
                        return Convert.ToString(property.Value);
                    }
                }
            }
            return "";
        }

        string NoCores()
        {
            query = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
            queryCollection = query.Get();
            foreach (ManagementObject mo in queryCollection)
            {
                foreach (PropertyData property in mo.Properties)
                {
                    if (property.Name == "NumberOfCores")
                    {
                        return Convert.ToString(property.Value);
                    }
                }
            }
            return "";
        }

    }
}
