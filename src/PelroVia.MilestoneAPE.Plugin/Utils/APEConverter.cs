/*
 * Maps event headers and controller numbers to fixed-width string ids for controllers, entrances,
 * doors, readers and signals, and builds display names from resources. GetSourceId chooses the
 * kind of item an event came from and reuses the same id builders, so event ids share their
 * format.
 */
using System;
using System.Globalization;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Plugin.Properties;
using PelroVia.MilestoneAPE.Plugin.Managers;

namespace PelroVia.MilestoneAPE.Plugin.Utils
{
    public static class APEConverter
    {
        public static string GetSourceId(this EventMessage eventMessage)
        {
            var headerInfo = eventMessage.HeaderInfo;

            var lacNo = headerInfo.LacNo;
            if (lacNo == 0)
                return null;

            var lacId = GetLacId(lacNo);
            // With a zero Gid the event maps to a signal or the controller, chosen by looking up
            // the message number as an invariant-culture string.
            if (headerInfo.Gid == 0)
            {
                var messageNo = eventMessage.MessageNo.ToString(CultureInfo.InvariantCulture);
                var boardNo = headerInfo.DoorNo;
                // The header destination is one below the signal number; for example LAC 3, board
                // 1, destination 0 as an input event gives DIP_______030101.
                var signalNo = headerInfo.DestinationNo + 1;
                if (IxdalinAPEEventManager.InputSignalEventNos.Contains(messageNo))
                {
                    return GetInputSignalId(lacNo, boardNo, signalNo);
                }
                else if (IxdalinAPEEventManager.OutputSignalEventNos.Contains(messageNo))
                {
                    return GetOutputSignalId(lacNo, boardNo, signalNo);
                }

                return lacId;
            }


            // With a nonzero Gid, a nonzero Did gives a reader, with Gid passed as the rcp number;
            // otherwise a nonzero DoorNo gives the entrance, else the controller.
            var rcpNo = headerInfo.Did;
            if (rcpNo != 0)
            {
                return GetReaderId(lacNo, headerInfo.Gid, rcpNo);
            }

            var doorNo = headerInfo.DoorNo;
            if (doorNo != 0)
            {
                return GetEntranceId(lacNo, headerInfo.Gid);
            }

            return lacId;
        }

        public static string GetLacId(int lacNo)
        {
            return $"LAC_________{lacNo:D4}";
        }

        public static string GetEntranceId(int lacNo, int rcpNo)
        {
            return $"ENTR____{lacNo:D4}{rcpNo:D4}";
        }

        public static string GetDoorId(int lacNo, int rcpNo, int doorNo)
        {
            return $"DOOR{lacNo:D4}{rcpNo:D4}{doorNo:D4}";
        }

        public static string GetReaderId(int lacNo, int rcpNo, int readerNo)
        {
            return $"RDR_{lacNo:D4}{rcpNo:D4}{readerNo:D4}";
        }

        public static string GetInputSignalId(int lacNo, int boardNo, int signalNo)
        {
            // Two digits per part, unlike the four used elsewhere; numbers above 99 print more
            // digits and lengthen the id.
            return $"DIP_______{lacNo:D2}{boardNo:D2}{signalNo:D2}";
        }

        public static string GetOutputSignalId(int lacNo, int boardNo, int signalNo)
        {
            return $"DOP_______{lacNo:D2}{boardNo:D2}{signalNo:D2}";
        }

        public static string GetFormattedControllerName(int lacNo)
        {
            return $"{Resources.ControllerTypeName} {lacNo}";
        }

        public static string GetFormattedEntranceName(string entranceName)
        {
            return $"{entranceName} ({Resources.DeviceDoorName})";
        }

        public static string GetFormattedReaderName(int readerNo)
        {
            // Odd numbers are entry readers and even ones exit; numbers above 2 get suffix 2, so
            // reader 3 is entry 2 and reader 2 is exit 1.
            var readerType = (readerNo % 2 != 0) ? Resources.DeviceEntryReaderName : Resources.DeviceExitReaderName;
            var inout = (readerNo > 2) ? "2" : "1";
            var formattedReaderName = $"{readerType} {inout}";
            return formattedReaderName;
        }

        public static string GetFormattedSignalName(string signalName, string inUseBy, bool isInput)
        {
            var formattedSignalName = string.IsNullOrEmpty(inUseBy) ? signalName : inUseBy;
            var signalType = isInput ? Resources.DeviceInputSignalName : Resources.DeviceOutputSignalName;
            return $"{signalType}: {formattedSignalName}";
        }
    }
}
