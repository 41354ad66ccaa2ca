/*
 * Pairs this PC with a networked device through SNMP MIB reads and writes made with
 * ENStreamController. The constructor loads this PC's registered name and an optional group number
 * from an INI file. The device holds ten pairing slots, and each slot is comma-separated name, IP
 * address and timestamp text that CPairInfo parses and rebuilds. UpdateIPAddressinDevice and
 * ShowInDevicePanel both open a device handle and reject a device in another group. They then read
 * all ten slots, pick one with GetTargetPairInfo, write it through SetDevicePairingInfo and
 * release the handle. UpdateIPAddressinDevice only refreshes a slot that already holds this PC's
 * name, while ShowInDevicePanel claims a slot and checks it by reading it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DocumentCapture
{
    public class PairingController
    {
        /// <summary>
        /// This OID is read as a string parsed with int.TryParse in UpdateIPAddressinDevice, and as
        /// an integer in ShowInDevicePanel and GetGroupIDMIB.
        /// </summary>
        const string GROUP_ID_MIB_OID = "1.3.6.1.4.1.1248.1.1.3.1.10.2.3.0";
        /// <summary>
        /// Stays null when the INI has no non-empty Name. In that case no parsed slot can match it
        /// by name, because parsed slot names are never null.
        /// </summary>
        public string ScanName { get; private set; }
        public bool UseGroupNumber { get; private set; }
        public int GroupNumber { get; private set; }

        /// <summary>
        /// Reads NSMInfo.ini once, so this instance does not see later changes to the file.
        /// GroupEnabled counts as on for any value above 0, and 1 is passed as the fallback for
        /// GroupNumber.
        /// </summary>
        public PairingController ()
        {
            var listFilePath = Path.Combine(SpecialPath.EventManagerDataFolder, "NSMInfo.ini");
            var doc = new IniDocument();
            doc.Load(listFilePath);

            var scanName = doc.GetValueAsString("NSM", "Name", string.Empty);
            if (!string.IsNullOrEmpty(scanName))
            {
                ScanName = scanName;
            }

            UseGroupNumber = doc.GetValueAsInt("NSM", "GroupEnabled", 0) > 0;
            GroupNumber = doc.GetValueAsInt("NSM", "GroupNumber", 1);
        }

        /// <summary>
        /// These are the results the pairing methods return. Pairing_Offilne is also the starting
        /// value that each method keeps when a step fails.
        /// </summary>
        public enum PAIRING_RESULT
        {
            Pairing_Success = 0,
            Pairing_Offilne = 1,
            Pairing_OtherGroup = 2,
            Pairing_NoUpdate = 3
        }

        /// <summary>
        /// Holds one pairing slot on the device, identified by its 1-based Index, together with the
        /// admin MIB revision that decides how the slot is written.
        /// </summary>
        public class CPairInfo
        {
            public string PCName { get; set; } = string.Empty;

            public string IPAddress { get; set; } = string.Empty;

            /// <summary>
            /// Expects "name,ip,stamp" with exactly three fields; any other shape leaves PCName and
            /// IPAddress empty and Date at default(DateTime). The stamp is parsed only when it has
            /// 12 characters: two digits each for year, month, day, hour, minute and second, with
            /// 2000 added to the year. Non-digit text makes int.Parse throw, and out-of-range parts
            /// make the DateTime constructor throw.
            /// </summary>
            public CPairInfo(string MIBString, int index, int adminMIBRev )
            {
                if( !string.IsNullOrEmpty(MIBString) )
                {
                    var info = MIBString.Split(',');
                    if( info.Length == 3 )
                    {
                        PCName = info[0];
                        IPAddress = info[1];

                        var date = info[2];
                        if( date.Length == 12 )
                        {
                            var year = int.Parse(date.Substring(0, 2)) + 2000;
                            var month = int.Parse(date.Substring(2, 2));
                            var day = int.Parse(date.Substring(4, 2));
                            var hour = int.Parse(date.Substring(6, 2));
                            var min = int.Parse(date.Substring(8, 2));
                            var sec = int.Parse(date.Substring(10, 2));

                            Date = new DateTime(year, month, day, hour, min, sec);
                        }
                    }
                }

                Index = index;
                AdminMIBRev = adminMIBRev;
            }
            /// <summary>
            /// Does the reverse of the constructor's parsing. A default Date is formatted too, so
            /// an unfilled slot still produces a 12-digit stamp.
            /// </summary>
            public string GetMIBString()
            {
                return PCName + "," + IPAddress + "," + Date.ToString("yyMMddHHmmss");
            }
            public DateTime Date { get; set; }
            public int Index { get; set; }

            public int AdminMIBRev { get; set; }

            /// <summary>
            /// Revisions below 4 set the slot text as a string on the info OID. Later revisions
            /// need the text encoded into the OID itself.
            /// </summary>
            public bool IsMIBSettingSupport
            {
                get { return AdminMIBRev < 4; }
            }
            public string SetInfoOID()
            {
                if (IsMIBSettingSupport)
                {
                    return string.Format("1.3.6.1.4.1.1248.1.1.3.1.10.3.1.2.{0}", Index);
                }

                // Each ASCII byte of the slot text becomes one more decimal OID component. For
                // example, Index 3 and the text "AB" give this base followed by .3.65.66. ASCII
                // encoding turns non-ASCII characters into '?', which is 63.
                string SetCSVOID = string.Format("1.3.6.1.4.1.1248.1.1.3.1.10.5.1.2.{0}", Index);

                string MIBString = GetMIBString();
                byte[] ByteArray = System.Text.Encoding.ASCII.GetBytes(MIBString);
                foreach (byte ByteData in ByteArray)
                {
                    SetCSVOID += ".";
                    SetCSVOID += ByteData.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                return SetCSVOID;
            }

            public string GetInfoOID()
            {
                return GetInfoOID(Index);
            }
            /// <summary>
            /// This is the same OID as the pre-revision-4 set path, so slots are always read from
            /// it whatever the revision.
            /// </summary>
            public static string GetInfoOID(int index)
            {
                return string.Format("1.3.6.1.4.1.1248.1.1.3.1.10.3.1.2.{0}", index);
            }
        }

        /// <summary>
        /// Picks the slot to write. It takes the slot already named ScanName first, then the first
        /// slot with an empty name, then the slot with the oldest Date. Unparsed stamps count as
        /// oldest because they stay at default(DateTime). It returns null for any list that does
        /// not hold exactly ten entries, including the empty list returned after a failed read.
        /// </summary>
        CPairInfo GetTargetPairInfo(List<CPairInfo> list)
        {
            // It has to be in the assumption that given list has 10 elements.
            if( list.Count == 10 )
            {
                var info = list.FirstOrDefault(a => a.PCName == ScanName);
                if( info != null )
                {
                    return info;
                }

                info = list.FirstOrDefault(a => string.IsNullOrEmpty(a.PCName));
                if (info != null)
                {
                    return info;
                }

                // OrderBy is stable, so when dates are equal the slot with the lowest index wins.
                info = list.OrderBy(a => a.Date).ElementAt(0);
                return info;
            }
            return null;
        }

        /// <summary>
        /// Returns slots 1 through 10 in order. It returns an empty list if the handle is not
        /// positive or if any single slot read fails, so callers never get a partial list.
        /// </summary>
        public List<CPairInfo> GetPairingInfomationList(ENStreamController ctr, int handle)
        {
            List<CPairInfo> list = new List<CPairInfo>();

            if( handle > 0 )
            {
                // Read once and copied into every slot, so each slot knows how it must be written.
                int adminMIBRev = ctr.ENStream_GetMIBIntegerWithDeviceHandle(handle, "1.3.6.1.4.1.1248.1.1.3.1.30.1.3.0");

                for ( int i= 1; i <= 10; i ++)
                {
                    string info;
                    if (ctr.ENStream_GetMIBStringWithDevHandle(handle, CPairInfo.GetInfoOID(i), out info) == ENStreamController.ENStreamResult.ENStream_Fail)
                    {
                        list.Clear();
                        break;
                    }
                    
                    var pair = new CPairInfo(info, i, adminMIBRev);
                    list.Add(pair);
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the group ID as decimal text. It returns an empty string when the handle is not
        /// positive or the read throws.
        /// </summary>
        public string GetGroupIDMIB(ENStreamController ctr, int handle)
        {
            if( handle > 0 )
            {
                try
                {
                    int groupId = ctr.ENStream_GetMIBIntegerWithDeviceHandle(handle, GROUP_ID_MIB_OID);
                    return groupId.ToString();
                }
                catch
                {

                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Refreshes only the slot that already carries ScanName, stamping it with the current time
        /// and the address from ENStream_GetPrimaryIPAddress. It never claims an empty slot or the
        /// oldest one. If the chosen slot belongs to another PC, the result stays Pairing_Offilne.
        /// It becomes Pairing_NoUpdate only when the slot list could not be read.
        /// </summary>
        public PAIRING_RESULT UpdateIPAddressinDevice(string scannerIPAddress)
        {
            PAIRING_RESULT result = PAIRING_RESULT.Pairing_Offilne;
            using (ENStreamController ctr = new ENStreamController())
            {
                int handle = ctr.ENStream_CreateDeviceHandle(scannerIPAddress);

                if (handle > 0)
                {
                    try
                    {
                        string MIBString = string.Empty;

                        if (ctr.ENStream_GetMIBStringWithDevHandle(handle, GROUP_ID_MIB_OID, out MIBString) == ENStreamController.ENStreamResult.ENStream_Success)
                        {
                            int groupId;
                            // The group check applies only when grouping is enabled and the device
                            // text parses as an integer. Text that cannot be parsed is treated as
                            // a match.
                            if( int.TryParse(MIBString, out groupId) && UseGroupNumber && GroupNumber != groupId)
                            {
                                result = PAIRING_RESULT.Pairing_OtherGroup;
                                // Thrown only to jump to the catch, which keeps the
                                // Pairing_OtherGroup result and still lets the handle be released
                                // below.
                                throw new OperationCanceledException();
                            }
                            // The call takes the device address, and its result is what the slot
                            // stores as IPAddress.
                            var pcIPAddress = ENStreamController.ENStream_GetPrimaryIPAddress(scannerIPAddress);

                            var list = GetPairingInfomationList(ctr, handle);

                            var targetInfo = GetTargetPairInfo(list);
                            if (targetInfo != null)
                            {
                                if (targetInfo.PCName == ScanName)
                                {
                                    targetInfo.Date = DateTime.Now;
                                    targetInfo.IPAddress = pcIPAddress;
                                    result = SetDevicePairingInfo(ctr, scannerIPAddress, targetInfo);
                                }
                            }
                            else
                            {
                                result = PAIRING_RESULT.Pairing_NoUpdate;
                            }
                        }
                    }
                    catch
                    {

                    }

                    // Reached on every path once the handle exists, because the catch above
                    // swallows all exceptions.
                    ctr.ENStream_ReleaseDeviceHandle(handle);

                }
            }

            return result;

        }



        // ShowInDevicePanel
        public async Task<PAIRING_RESULT> ShowInDevicePanel(string scannerIPAddress)
        {
            // Runs the blocking device calls on a thread-pool thread, and the lambda's result
            // becomes the task's result.
            return await Task.Run(() =>
           {

               PAIRING_RESULT result = PAIRING_RESULT.Pairing_Offilne;
               using (ENStreamController ctr = new ENStreamController())
               {
                   int handle = ctr.ENStream_CreateDeviceHandle(scannerIPAddress);

                   if (handle > 0)
                   {
                       try
                       {
                           string MIBString = string.Empty;

                           // Unlike UpdateIPAddressinDevice, this reads the group ID only when
                           // grouping is on, and it treats a value of 0 or less as a match.
                           if (UseGroupNumber)
                           {
                               var groupId = ctr.ENStream_GetMIBIntegerWithDeviceHandle(handle, GROUP_ID_MIB_OID);
                               if (groupId > 0 && GroupNumber != groupId)
                               {
                                   result = PAIRING_RESULT.Pairing_OtherGroup;
                                   throw new OperationCanceledException();
                               }
                           }
                           var list = GetPairingInfomationList(ctr, handle);
                           var targetInfo = GetTargetPairInfo(list);
                           // Null here means the slot list was not read completely.
                           if (targetInfo == null)
                           {
                               result = PAIRING_RESULT.Pairing_Offilne;
                               throw new OperationCanceledException();
                           }

                           var pcIPAddress = ENStreamController.ENStream_GetPrimaryIPAddress(scannerIPAddress);
                           targetInfo.Date = DateTime.Now;
                           targetInfo.IPAddress = pcIPAddress;
                           // Takes over the chosen slot, which may be an empty slot or the oldest
                           // entry of another PC.
                           targetInfo.PCName = ScanName;

                           if (SetDevicePairingInfo(ctr, scannerIPAddress, targetInfo) == PAIRING_RESULT.Pairing_Success)
                           {
                               // Reads the slot back and accepts the pairing only if the stored
                               // name now equals ScanName. A write reported as successful but not
                               // seen in the slot gives Pairing_Offilne.
                               ctr.ENStream_GetMIBStringWithDevHandle(handle, targetInfo.GetInfoOID(), out MIBString);
                               if (!string.IsNullOrEmpty(MIBString))
                               {
                                   var info = new CPairInfo(MIBString, targetInfo.Index, targetInfo.AdminMIBRev);
                                   if (info.PCName == ScanName)
                                   {
                                       result = PAIRING_RESULT.Pairing_Success;
                                       // Returning from inside try still runs the finally block,
                                       // so the handle is released.
                                       return result;
                                   }
                               }

                               result = PAIRING_RESULT.Pairing_Offilne;
                           }
                       }
                       catch
                       {

                       }
                       finally
                       {
                           // Setting the handle to zero keeps this block from releasing it a
                           // second time.
                           if (handle > 0)
                           {
                               ctr.ENStream_ReleaseDeviceHandle(handle);
                               handle = 0;
                           }
                       }
                   }
               }

               return result;
           });
        }

        /// <summary>
        /// Writes one slot by device address rather than through the open handle. Revisions below 4
        /// set the slot text as a string. Later revisions read an integer from the OID built by
        /// SetInfoOID, which has the text inside it, and count a returned 1 as success.
        /// </summary>
        public PAIRING_RESULT SetDevicePairingInfo(ENStreamController ctr, string scannerIPAddress,  CPairInfo info)
        {
            PAIRING_RESULT result = PAIRING_RESULT.Pairing_Offilne;

            if (info.IsMIBSettingSupport)
            {
                if (ctr.ENStream_SetMIBString(scannerIPAddress, info.SetInfoOID(), info.GetMIBString()) == ENStreamController.ENStreamResult.ENStream_Success)
                {
                    result = PAIRING_RESULT.Pairing_Success;
                }
            }
            else
            {
                if (ctr.ENStream_GetMIBInteger(scannerIPAddress, info.SetInfoOID()) == 1)
                {
                    result = PAIRING_RESULT.Pairing_Success;
                }
            }
            return result;
        }
    }
}
