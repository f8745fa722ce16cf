/*
 * Lists the ports the native layer reports as occupied and, for the CAD, Rhino and Evtanix port
 * ranges, probes each port to learn which program answers there. FindAllOccupiedPorts copies the
 * native port table into a dictionary. GetCurrentPortList filters that table by range and builds
 * readable keys through AddPortToDictionary. GetCurrentNonOccupiedPort turns those keys back into
 * port numbers so it can step past ports in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NSSynchronize.UnsafeNativeMethods;
namespace NSSynchronize
{
    public static class ServerMonitor
    {
        /// <summary>
        /// The layout must match the native table entry: a 32-bit port id followed by a UTF-16
        /// string pointer, which is copied into a managed string when marshaled.
        /// </summary>
        public struct PortPair
        {
            public UInt32 PortId;

            //make sure property is String type, In common port instance, monitoring port process info
            [MarshalAs(UnmanagedType.LPWStr)]
            public String Value;
        }

        //0: no occupied port found  1: occupied ports found
        public static int FindAllOccupiedPorts(Dictionary<uint, string> portsDic)
        {
            portsDic.Clear();
            IntPtr[] ptrPortInfoArr = new IntPtr[2];

            IntPtr structPtr = UnsafeNativeMonitorMethods.FindSynchronizeAllOccupiedPorts();
            try
            {
                // The native block holds two pointers: the first leads to the entry count, the
                // second to a packed array of PortPair entries.
                Marshal.Copy(structPtr, ptrPortInfoArr, 0, 2);
                int portCount = (Int32)Marshal.PtrToStructure(ptrPortInfoArr[0], typeof(Int32));

                for (int i = 0; i < portCount; i++)
                {
                    IntPtr ptrCurrent = ptrPortInfoArr[1] + i * Marshal.SizeOf(typeof(PortPair));
                    PortPair portPair = (PortPair)Marshal.PtrToStructure(ptrCurrent, typeof(PortPair));


                    portsDic.Add(portPair.PortId, portPair.Value);
                }
            }
            finally
            {
                // The native block is freed only after the strings are copied into managed memory,
                // and also when reading it throws.
                UnsafeNativeMonitorMethods.DeleteSynchronizePortPairsDic(structPtr);
            }

            if (portsDic.Count == 0)
                return 0;
            else
                return 1;
        }

        #region report evtanix used port
        public static void GetCurrentNonOccupiedPort(String exeType, ref int portId)
        {
            

            Dictionary<String, int> portProcessDic = GetCurrentPortList(exeType);

            if (portProcessDic == null || portProcessDic.Count == 0)
                return;


            List<int> portIdDicIndexNumList = new List<int>();
            String[] separators = { "#" };


            // An unknown exeType never gets here with data, since GetCurrentPortList adds nothing
            // for it.
            int portBaseNum = 0;
            switch (exeType)
            {
                case "Rhino": portBaseNum = 51120; break;
                case "CAD": portBaseNum = 50050; break;
                case "Evtanix": portBaseNum = 52230; break;
                default: break;
            }

            // Each key starts with the port offset before '#', so a Rhino key beginning "3# " maps
            // back to port 51123.
            portIdDicIndexNumList = portProcessDic.Keys.Select(i =>Convert.ToInt32(i.Split(separators, StringSplitOptions.RemoveEmptyEntries).First()) + portBaseNum).ToList();
            
            //Rhino port range  51120---51134

            //server port : 52230---52244
            
            do
            {
                // portId always moves up at least once. Starting from 51120 with 51121 and 51122
                // in use, it ends at 51123; if no port is listed, the method returns earlier and
                // portId is unchanged.
                portId += 1;
            }
            while (portIdDicIndexNumList.Contains(portId));

        }


        public static Dictionary<String, int> GetCurrentPortList(String exeType)
        {
            //save all used port pair
            var portsDic = new Dictionary<uint, string>();
            FindAllOccupiedPorts(portsDic);
            Dictionary<String, int> portsProcessDic = new Dictionary<string, int>();
            foreach (var item in portsDic)
            {
                // The bounds are exclusive, so the base port itself is never listed; for CAD this
                // covers 50051 to 50064.
                if(exeType == "CAD" && item.Key>50050 &&item.Key < 50065)
                {
                    AddPortToDictionary(portsProcessDic, item, 50050);
                }
                else if (exeType == "Rhino" && item.Key > 51120 && item.Key < 51135)
                {
                    AddPortToDictionary(portsProcessDic, item, 51120);
                }
                else if (exeType == "Evtanix" && item.Key > 52230 && item.Key < 52245)
                {
                    AddPortToDictionary(portsProcessDic, item, 52230);
                }


            }



            return portsProcessDic;
        }

        private static void AddPortToDictionary(Dictionary<String, int> portsProcessDic, KeyValuePair<uint, string> item, int baseNum)
        {
            String[] currentinfo = new string[2];
            Boolean bResult = false;
            if (baseNum == 52230)
            {
                bResult = NSCommonMessageService.GetPortRunningInfo((UInt16)item.Key,currentinfo);
                // For Evtanix ports the probe only decides inclusion; its text and title are
                // replaced, giving keys like "2# : Evtanix".
                currentinfo[0] = "Evtanix";
                currentinfo[1] = "";
            }
            else if (baseNum == 51120)
            {
                bResult = NSCommonMessageService.GetPortRunningInfo((UInt16)item.Key, currentinfo);
                currentinfo[0] = "Rhino";
            }
            else if (baseNum == 50050)
            {
                bResult = NSCommonMessageService.GetPortRunningInfo((UInt16)item.Key, currentinfo);
                // CAD keys join the reported text and title with a plus sign.
                currentinfo[1] = "+" + currentinfo[1];
            }

            if (!bResult)
                return;
            // For Rhino port 51123 answering with title app.exe, the key is "3# : Rhinoapp.exe";
            // the value is the native Value string parsed as an integer.
            string key = string.Format("{0}# : {1}{2}", item.Key - baseNum, currentinfo[0],currentinfo[1]);
            int value = Convert.ToInt32(item.Value);
            portsProcessDic.Add(key, value);

        }

        #endregion
    }
}
