/*
 * Gathers a snapshot of the hardware and operating system. It runs three WMI queries in turn,
 * against Win32_ComputerSystem, Win32_Processor and Win32_OperatingSystem, and copies selected
 * properties as strings into the public fields of one ComputerInfo. A query that returns no
 * instance leaves its fields null.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Velderen.Common.Logging;
using System.Management;

namespace Velderen.Common.LogParser
{
    class ComputerInfo
    {
        public String PC_Vendor;
        public String PC_Model;

        public String CPU_Speed;
        public String CPU_Family;
        public String CPU_Cores;

        public String OS_Name;
        public String OS_Version;
        public String OS_Architecture;
        public String OS_Memory;

        /// <summary>
        /// Each loop assigns the fields for every returned instance. When a query yields several
        /// objects, as on a machine with more than one processor, the values of the last one
        /// remain. A property whose WMI value is null makes ToString throw a
        /// NullReferenceException, and Read fails.
        /// </summary>
        public static ComputerInfo Read()
        {
            ComputerInfo ret = new ComputerInfo();
            ObjectQuery oq = new SelectQuery("Select * from Win32_ComputerSystem");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(oq))
            {
                foreach (ManagementObject wmi_HD in searcher.Get())
                {

                    // Refreshes the object's property values from WMI before they are read.
                    wmi_HD.Get();
                    ret.PC_Vendor = wmi_HD["Manufacturer"].ToString();
                    ret.PC_Model = wmi_HD["Model"].ToString();
                }
            }

            oq = new SelectQuery("Select * from Win32_Processor");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(oq))
            {
                foreach (ManagementObject wmi_HD in searcher.Get())
                {

                    wmi_HD.Get();
                    ret.CPU_Speed = wmi_HD["MaxClockSpeed"].ToString();
                    ret.CPU_Family = wmi_HD["Caption"].ToString();
                    ret.CPU_Cores = wmi_HD["NumberOfCores"].ToString();
                }
            }

            oq = new SelectQuery("Select * from Win32_OperatingSystem");
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(oq))
            {
                foreach (ManagementObject wmi_HD in searcher.Get())
                {

                    wmi_HD.Get();
                    ret.OS_Name = wmi_HD["Caption"].ToString();
                    ret.OS_Version = wmi_HD["Version"].ToString();
                    ret.OS_Architecture = wmi_HD["OSArchitecture"].ToString();
                    ret.OS_Memory = wmi_HD["TotalVisibleMemorySize"].ToString();
                }
            }
            return ret;
        }
    }
}
