/*
 * Collects machine identifiers such as BIOS, CPU, disk, network card, OS and user details into one
 * object and turns them into JSON text for printing and comparison. GetCurrentHardwareInfo creates
 * an instance and runs Init, which calls one Utils.SystemEnvHelper probe per field, each wrapped
 * on its own so a failure is logged and that field keeps its default. Init then turns empty lists
 * into null, which ConvertToJObject relies on to skip them. ToString and Equals rest on the full
 * JObject text, while GetHashCode mixes only four of the fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using NorviLio.Logging;



namespace NorviLio.Model
{
    /// <summary>
    /// 电脑硬件信息，用于唯一设备码的计算
    /// </summary>
    public class HardWareInfo
    {
        /// <summary>
        /// BIOS 序列号
        /// </summary>
        [JsonProperty("BIOSSerialNumber")]
        public string BIOSSerialNumber;

        /// <summary>
        /// BIOS UUID
        /// </summary>
        [JsonProperty("BIOSUUID")]
        public string BIOSUUID;

        /// <summary>
        /// 电脑制造器
        /// </summary>
        [JsonProperty("BoardManufacturer")]
        public string BoardManufacturer;

        /// <summary>
        /// 处理器唯一算法得到的 ID
        /// </summary>
        [JsonProperty("CPUID")]
        public string CPUID;

        /// <summary>
        /// 处理器芯片序列号
        /// </summary>
        [JsonProperty("CPUSerialNumber")]
        public string CPUSerialNumber;

        /// <summary>
        /// 处理器制造者
        /// </summary>
        [JsonProperty("CPUManufacturer")]
        public string CPUManufacturer;

        /// <summary>
        /// 计算机系统类型
        /// </summary>
        [JsonProperty("ComputerSystemType")]
        public string ComputerSystemType;

        /// <summary>
        /// 计算机系统制造商
        /// </summary>
        [JsonProperty("ComputerSystemManufacturer")]
        public string ComputerSystemManufacturer;

        /// <summary>
        /// 计算机系统产品
        /// </summary>
        [JsonProperty("ComputerSystemProduct")]
        public string ComputerSystemProduct;

        /// <summary>
        /// 所有硬盘序列号
        /// </summary>
        [JsonProperty("HardDiskSerialNumbers")]
        public List<string> HardDiskInfoSerialNumbers;

        /// <summary>
        /// 是否是 64 位的程序
        /// </summary>
        [JsonProperty("Is64BitProcess")]
        public bool Is64BitProcess;

        /// <summary>
        /// 是否是 64 位的操作系统
        /// </summary>
        [JsonProperty("Is64BitOperatingSystem")]
        public bool Is64BitOperatingSystem;

        /// <summary>
        /// 计算机设备名
        /// </summary>
        [JsonProperty("MachineName")]
        public string MachineName;

        /// <summary>
        /// 系统用户的唯一 ID
        /// </summary>
        [JsonProperty("MachineGUID")]
        public string MachineGUID;

        /// <summary>
        /// 主板 // （有些型号的主板不返回硬件信息，无法获取）
        /// </summary>
        [JsonProperty("MotherboardSerialNumber")]
        public string MotherboardSerialNumber;

        /// <summary>
        /// 网卡 MAC 地址
        /// </summary>
        [JsonProperty("NetCardMACAddresses")]
        public List<string> NetCardMACAddresses;

        /// <summary>
        /// 操作系统版本号
        /// </summary>
        [JsonProperty("OperatingSystemVersionSimple")]
        public string OperatingSystemVersionSimple;

        /// <summary>
        /// 操作系统版本号
        /// </summary>
        [JsonProperty("OperatingSystemVersion")]
        public string OperatingSystemVersion;

        /// <summary>
        /// 操作系统版本类型名称
        /// </summary>
        [JsonProperty("OperatingSystemCaption")]
        public string OperatingSystemCaption;

        /// <summary>
        /// 操作系统版本
        /// </summary>
        [JsonProperty("OSVersion")]
        public string OSVersion;

        /// <summary>
        /// 产品 ID
        /// </summary>
        [JsonProperty("ProductId")]
        public string ProductId;

        /// <summary>
        /// 主驱动器界面
        /// </summary>
        [JsonProperty("SystemDiskDriveModel")]
        public string SystemDiskDriveModel;

        /// <summary>
        /// 主驱动器序列号
        /// </summary>
        [JsonProperty("SystemDiskDriveSerialNumber")]
        public string SystemDiskDriveSerialNumber;

        /// <summary>
        /// 获取系统当前用户的用户名
        /// </summary>
        [JsonProperty("UserName")]
        public string UserName;

        /// <summary>
        /// 获取全部硬件信息
        /// </summary>
        public void Init()
        {
            // Primary BIOS serial probe; if it throws or yields null or an empty string, the
            // alternative probe further down is tried.
            try
            {
                BIOSSerialNumber = Utils.SystemEnvHelper.GetBIOSSerialNumber1(); //BIOS 序列号
            }
            catch (Exception ex)
            {
                // Every catch in Init logs with the same HardwareInfo.Init tag, so only the logged
                // exception shows which probe failed; execution then continues with the next field
                // instead of aborting.
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            // Reached both when the first probe threw, leaving the field null, and when it
            // returned "", so either case leads to a second attempt.
            if (string.IsNullOrEmpty(BIOSSerialNumber))
            {
                try
                {
                    // If this also fails, BIOSSerialNumber stays null or empty and is written that
                    // way by ConvertToJObject and skipped by GetHashCode when null.
                    BIOSSerialNumber = Utils.SystemEnvHelper.GetBIOSSerialNumber(); //BIOS 序列号2
                }
                catch (Exception ex)
                {
                    Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
                }
            }
            try
            {
                // Each of the remaining probes writes only its own field and reads none of the
                // others, so their order does not affect the result.
                BIOSUUID = Utils.SystemEnvHelper.GetBIOSUUID(); //BIOS UUID
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                BoardManufacturer = Utils.SystemEnvHelper.GetBoardManufacturer(); //电脑制造器
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                ComputerSystemManufacturer = Utils.SystemEnvHelper.GetComputerSystemManufacturer();
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                ComputerSystemProduct = Utils.SystemEnvHelper.GetComputerSystemProduct();
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                ComputerSystemType = Utils.SystemEnvHelper.GetComputerSystemType();
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                // CPUID and CPUSerialNumber come from separate probes; only CPUSerialNumber takes
                // part in GetHashCode.
                CPUID = Utils.SystemEnvHelper.GetCPUID(); //处理器唯一算法得到的 ID
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                CPUManufacturer = Utils.SystemEnvHelper.GetCPUManufacturer(); //处理器制造者
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                CPUSerialNumber = Utils.SystemEnvHelper.GetCPUSerialNumber(); //处理器芯片序列号
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                // Fills HardDiskInfoSerialNumbers, which Newtonsoft.Json writes under
                // HardDiskSerialNumbers but ConvertToJObject writes as numbered
                // harddisk_info_serial_numbers_N keys; an empty result becomes null in
                // clearEmptyItem.
                HardDiskInfoSerialNumbers = Utils.SystemEnvHelper.GetSystemDiskDriveSerialNumbers(); //所有硬盘 End
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                // On failure both 64-bit flags stay false, which ConvertToJObject writes exactly
                // like a genuine 32-bit answer.
                Is64BitOperatingSystem = Utils.SystemEnvHelper.GetIs64BitOperatingSystem(); //是否是 64 位操作系统
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                Is64BitProcess = Utils.SystemEnvHelper.GetIs64BitProcess(); //是否是 64 位程序
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                // MachineGUID is one of the four fields GetHashCode mixes, together with
                // BIOSSerialNumber, CPUSerialNumber and ComputerSystemManufacturer.
                MachineGUID = Utils.SystemEnvHelper.GetMachineGUID(); //系统用户唯一 ID
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                // MachineName ends up in the JObject text, so renaming the computer makes an
                // otherwise identical snapshot compare unequal under Equals.
                MachineName = Utils.SystemEnvHelper.GetMachineName(); //计算机设备名
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                MotherboardSerialNumber = Utils.SystemEnvHelper.GetMotherboardSerialNumber(); //主板
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                // Like the disk list, an empty MAC list becomes null, so no
                // net_card_mac_addresses_N keys are written for it.
                NetCardMACAddresses = Utils.SystemEnvHelper.GetNetCardMacAdresses(); //网卡 MAC 地址
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                OperatingSystemCaption = Utils.SystemEnvHelper.GetOperatingSystemCaption(); //操作系统版本名
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                OperatingSystemVersion = Utils.SystemEnvHelper.GetOperatingSystemVersion(); //操作系统版本号
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                OperatingSystemVersionSimple = Utils.SystemEnvHelper.GetOperatingSystemVersionSimple(); //操作系统版本号简化
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                OSVersion = Utils.SystemEnvHelper.GetOSVersion(); //操作系统版本
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            try
            {
                ProductId = Utils.SystemEnvHelper.GetProductId(); //产品 ID
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }



            try
            {
                // The system disk model and serial are probed separately from the disk list above
                // and are written under their own keys.
                SystemDiskDriveModel = Utils.SystemEnvHelper.GetSystemDiskDriveModel(); //主驱动器界面
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                SystemDiskDriveSerialNumber = Utils.SystemEnvHelper.GetSystemDiskDriveSerialNumber(); //主驱动器序列号
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }


            try
            {
                // UserName is part of the JObject text too, so the same machine read under another
                // account compares unequal under Equals.
                UserName = Utils.SystemEnvHelper.GetUserName(); //系统当前用户的名字
            }
            catch (Exception ex)
            {
                Utils.LogHelper.WriteLog(Utils.LogLevel.ERROR, LogAppService.serviceException("HardwareInfo.Init"), ex);
            }

            // Must run after every probe so that both list fields end up either null or holding at
            // least one entry.
            clearEmptyItem();
        }

        /// <summary>
        /// 获取当前硬件信息
        /// </summary>
        public static HardWareInfo GetCurrentHardwareInfo()
        {
            // The constructor does not run Init, so a plain new HardWareInfo() has every field
            // unset; this factory returns a populated snapshot.
            var info = new HardWareInfo();
            info.Init();
            return info;
        }

        /// <summary>
        /// Normalises the two list fields so that null and empty both end up as null; scalar fields
        /// are left untouched.
        /// </summary>
        private void clearEmptyItem()
        {
            if (this.HardDiskInfoSerialNumbers == null || this.HardDiskInfoSerialNumbers.Count == 0)
            {
                this.HardDiskInfoSerialNumbers = null;
            }
            if (this.NetCardMACAddresses == null || this.NetCardMACAddresses.Count == 0)
            {
                this.NetCardMACAddresses = null;
            }
        }

        /// <summary>
        /// 以 JObject 转换
        /// </summary>
        public JObject ConvertToJObject()
        {
            // Keys are snake_case and written in a fixed order, independent of the JsonProperty
            // names on the fields, so the same values always give the same text from ToString.
            JObject jobject = new JObject();
            jobject.Add("bios_serial_number", this.BIOSSerialNumber);
            jobject.Add("bios_uuid", this.BIOSUUID);
            jobject.Add("board_manufacturer", this.BoardManufacturer);
            jobject.Add("computer_system_manufacturer", this.ComputerSystemManufacturer);
            jobject.Add("computer_system_product", this.ComputerSystemProduct);
            jobject.Add("computer_system_type", this.ComputerSystemType);
            jobject.Add("cpuid", this.CPUID);
            jobject.Add("cpu_manufacturer", this.CPUManufacturer);
            jobject.Add("cpu_serial_number", this.CPUSerialNumber);
            // Lists are flattened into numbered keys: disks ["A", "B"] add
            // harddisk_info_serial_numbers_0 = "A" and harddisk_info_serial_numbers_1 = "B", so
            // list order changes the output.
            if (this.HardDiskInfoSerialNumbers != null)
            {
                for (int i = 0; i < this.HardDiskInfoSerialNumbers.Count; i++)
                {
                    // JObject.Add throws on a repeated key; the index suffix keeps each key
                    // distinct.
                    jobject.Add("harddisk_info_serial_numbers_" + i.ToString(), this.HardDiskInfoSerialNumbers[i]);
                }
            }
            // Both booleans are always written, so a false left by a failed probe still appears in
            // the output.
            jobject.Add("is_64bit_operating_system", this.Is64BitOperatingSystem);
            jobject.Add("is_64bit_process", this.Is64BitProcess);
            jobject.Add("machine_guid", this.MachineGUID);
            jobject.Add("machine_name", this.MachineName);
            jobject.Add("motherboard_serial_number", this.MotherboardSerialNumber);
            // A null list, including one emptied by clearEmptyItem, adds no keys at all.
            if (this.NetCardMACAddresses != null)
            {
                for (int i = 0; i < this.NetCardMACAddresses.Count; i++)
                {
                    jobject.Add("net_card_mac_addresses_" + i.ToString(), this.NetCardMACAddresses[i]);
                }
            }
            jobject.Add("operating_system_caption", this.OperatingSystemCaption);
            jobject.Add("operating_system_version", this.OperatingSystemVersion);
            jobject.Add("operating_system_version_simple", this.OperatingSystemVersionSimple);
            jobject.Add("os_version", this.OSVersion);
            jobject.Add("product_id", this.ProductId);
            jobject.Add("system_disk_drive_model", this.SystemDiskDriveModel);
            jobject.Add("system_disk_drive_serial_number", this.SystemDiskDriveSerialNumber);
            jobject.Add("user_name", this.UserName);
            return jobject;
        }
        public override string ToString()
        {
            // Two instances print the same text exactly when every key written by ConvertToJObject
            // has the same value in both.
            return ConvertToJObject().ToString();
        }
        public override bool Equals(object obj)
        {
            // Anything that is not a HardWareInfo, including null, is unequal.
            HardWareInfo tinfo = obj as HardWareInfo;
            if (tinfo == null)
            {
                return false;
            }
            // Compares the full JSON text, so list order and fields such as UserName or
            // MachineName count, whereas GetHashCode uses only four fields; equal objects
            // therefore still share a hash.
            return this.ToString().Equals(tinfo.ToString());
        }

        /// <summary>
        /// 以远程设备码的生成重载，简化比较
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the string hashes of four fields; a null field adds nothing, so all four null
            // gives 0.
            int hash = 0;
            if (BIOSSerialNumber != null)
            {
                // If two of the fields hold the same string their hashes cancel, e.g. equal
                // BIOSSerialNumber and MachineGUID leave only the other two fields in the result.
                hash ^= BIOSSerialNumber.GetHashCode();
            }
            if (CPUSerialNumber != null)
            {
                hash ^= CPUSerialNumber.GetHashCode();
            }
            if (ComputerSystemManufacturer != null)
            {
                hash ^= ComputerSystemManufacturer.GetHashCode();
            }
            if (MachineGUID != null)
            {
                hash ^= MachineGUID.GetHashCode();
            }
            // Unequal objects may share this value; only Equals decides equality.
            return hash;
        }
    }
}
