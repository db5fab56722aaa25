/*
 * Reports facts about the local machine as indented JSON strings: whether the operating system is
 * 64-bit, the machine name, and one record per network adapter. The two filtered methods do not
 * query adapters themselves. They call GetNetworkInterfaceInfo, parse its JSON back into models,
 * and keep the adapters whose status and type text match. They therefore depend on the enum names
 * that the first method writes into those fields.
 */
using AgentsDashboard.Models.Info;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace AgentManager.BLL.Tools
{
    public static class InfoPCManager
    {
        /// <summary>
        /// Ottiene se il sistema operativo è a 64 bit
        /// </summary>
        /// <returns></returns>
        public static bool IsSystem64Bit()
        {
            // This reflects the operating system, not the running process, so a 32-bit process on
            // 64-bit Windows still gets true.
            return Environment.Is64BitOperatingSystem;
        }
        /// <summary>
        /// Ottiene il nome del computer
        /// </summary>
        /// <returns></returns>
        public static string GetMachineInfo()
        {
            // The name is wrapped in a model so callers receive a JSON object such as {
            // "MachineName": ... } rather than a bare string.
            MachineInfoModel machine = new MachineInfoModel() { MachineName = Environment.MachineName };

            return JsonConvert.SerializeObject(machine, Formatting.Indented);
        }

        /// <summary>
        /// Ottiene informazione sulle interfacce di rete del computer
        /// </summary>
        /// <returns></returns>
        public static string GetNetworkInterfaceInfo()
        {
            List<NetworkInterfaceInfoModel> networkInterfaceInfoModels = new List<NetworkInterfaceInfoModel>();
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in adapters)
            {
                NetworkInterfaceInfoModel networkInterfaceInfo = new NetworkInterfaceInfoModel();
                networkInterfaceInfo.Description = adapter.Description;
                networkInterfaceInfo.Name = adapter.Name;
                networkInterfaceInfo.Id = adapter.Id;
                // Enum values are stored as their names, for example "Up" or "Ethernet". The
                // filter methods below compare against exactly these strings.
                networkInterfaceInfo.OperationalStatus = adapter.OperationalStatus.ToString();
                networkInterfaceInfo.NetworkInterfaceType = adapter.NetworkInterfaceType.ToString();
                // PhysicalAddress.ToString gives the hex digits with no separators, and an empty
                // string for adapters without a hardware address.
                networkInterfaceInfo.PhysicalAddress = adapter.GetPhysicalAddress().ToString();

                // Each pass overwrites the same two fields, so only the last unicast address the
                // OS lists (IPv4 or IPv6) is kept. An adapter with no unicast address keeps the
                // model's default values.
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    networkInterfaceInfo.IpAddress = ip.Address.ToString();
                    networkInterfaceInfo.IpAddressFamily = ip.Address.AddressFamily.ToString();
                }

                networkInterfaceInfoModels.Add(networkInterfaceInfo);
            }

            return JsonConvert.SerializeObject(networkInterfaceInfoModels, Formatting.Indented);
        }

        /// <summary>
        /// Ottiene informazioni con stato "up" e tipo "Ethernet" delle interfacce di rete del computer
        /// </summary>
        /// <returns></returns>
        public static string GetNetworkInterfaceInfo_Up_Ethernet()
        {
            var jsonNetworkInterfaceInfos = GetNetworkInterfaceInfo();
            var networkInterfaceInfos = JsonConvert.DeserializeObject<List<NetworkInterfaceInfoModel>>(jsonNetworkInterfaceInfos);

            // The comparison is exact and case-sensitive. The lazy Where is evaluated during
            // serialization, and an empty match gives "[]".
            return JsonConvert.SerializeObject(networkInterfaceInfos.Where(nii => nii.OperationalStatus == "Up" && nii.NetworkInterfaceType == "Ethernet"), Formatting.Indented);
        }

        /// <summary>
        /// Ottiene informazioni con stato "up" e tipo "Wireless80211" delle interfacce di rete del computer
        /// </summary>
        /// <returns></returns>
        public static string GetNetworkInterfaceInfo_Up_Wireless80211()
        {
            var jsonNetworkInterfaceInfos = GetNetworkInterfaceInfo();
            var networkInterfaceInfos = JsonConvert.DeserializeObject<List<NetworkInterfaceInfoModel>>(jsonNetworkInterfaceInfos);

            // Same round trip as the Ethernet variant, but it keeps running adapters whose type
            // name is Wireless80211.
            return JsonConvert.SerializeObject(networkInterfaceInfos.Where(nii => nii.OperationalStatus == "Up" && nii.NetworkInterfaceType == "Wireless80211"), Formatting.Indented);
        }
    }
}
