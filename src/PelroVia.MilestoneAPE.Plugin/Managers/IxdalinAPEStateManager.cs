/*
 * Keeps the states of controller, door and server items in step with telegrams and events from the
 * access system and reports changes through FireStatesChanged. The event manager calls
 * ProcessLacStatus and ProcessDeviceStatus for raw status telegrams, and ProcessEventMessage for
 * ordinary events with ids it derived from the header. Taking a controller online or offline
 * cascades to its doors and their children, and doors are reset to Unknown when going offline.
 * SetServerOnlineOfflineState marks the server and, when offline, all its controllers. GetStates
 * answers queries by reading each configured item's Status.
 */
using System;
using System.Collections.Generic;
using VideoOS.Platform.AccessControl.Plugin;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using PelroVia.MilestoneAPE.Plugin.Configurations;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
    public class IxdalinAPEStateManager : ACStateManager
    {
        private readonly ISystem m_System;

        
        internal IxdalinAPEStateManager(ISystem system)
        {
            m_System = system;
        }

        /// <summary>
        /// Unknown ids are logged and skipped, and items with a null Status are left out, so the
        /// result can be shorter than the input.
        /// </summary>
        public override IEnumerable<ACState> GetStates(IEnumerable<String> operationableInstanceIds)
        {
            List<ACState> states = new List<ACState>();
            foreach (string id in operationableInstanceIds)
            {
                ConfigurationItem configItem = m_System.ConfigurationManager.LookupItem<ConfigurationItem>(id);
                if (configItem == null)
                {
                    ACUtil.Log(false, LogLocation.StateManager, "Failed to find config item with id: " + id);
                    continue;
                }

                ACState status = configItem.Status;
                if (status != null)
                {
                    states.Add(status);
                }
            }

            return states;
        }


        public void ProcessLacStatus(EventMessage ev)
        {
            string formatted = GetFormattedTelegram(ev.Telegram);
            if (formatted == null)
            {
                string message = string.Format("Failed to parse LAC status telegram: {0}", ev.Telegram);
                ACUtil.Log(true, LogLocation.StateManager, message);
                return;
            }

            // After the leading '@', character 1 encodes the LAC number as an offset from '@' (for
            // example 'B' gives 2), and character 2 is a flag.
            int lacNo = formatted[1] - '@';
            char onlineFlag = formatted[2];

            string log = string.Format("LAC '{0}' status is '{1}'", lacNo, onlineFlag);
            ACUtil.Log(false, LogLocation.EventManager, log);

            // notify all controllers that are configured for the affected LAC
            HandleLacOnlineOffline(lacNo, onlineFlag != 'D');
        }

        public void ProcessDeviceStatus(EventMessage ev)
        {
            string formatted = GetFormattedTelegram(ev.Telegram);
            if (formatted == null)
            {
                string message = string.Format("Failed to parse LAC status telegram: {0}", ev.Telegram);
                ACUtil.Log(true, LogLocation.StateManager, message);
                return;
            }

            int lacNo = formatted[1] - '@';
            char errFlag = formatted[2];

            // no info 
            if (errFlag == 'D')
            {
                return;
            }

            // The telegram reports entrances in two-character slots, with result codes at
            // positions 5, 7, …, 19. The length check needs at least 21 characters.
            const int bytesPerRcp = 2;
            const int seqIdOffset = 3;
            const int rcpBitsStart = 5;
            const int resultOffset = 20;
            
            if (formatted.Length < resultOffset + 1)
            {
                string log = string.Format("Failed to parse device status telegram: {0}", ev.Telegram);
                ACUtil.Log(true, LogLocation.StateManager, log);
                return;
            }

            DoorControllerItem[] rcpItems = m_System.ConfigurationManager.GetEntrancesOfLac(lacNo);
            List<ConfigurationItem> statusList = new List<ConfigurationItem>();
            // Eight slots are read. For i = 5, the sequence number is (5-3)/2 = 1; for i = 19, it
            // is 8.
            for (int i = rcpBitsStart; i < (resultOffset + 1); i += bytesPerRcp)
            {
                int rcpSeqNo = (i - seqIdOffset) / bytesPerRcp;
                char rcpResultCode = formatted[i];

                string log = string.Format("RCP '{0}' status is '{1}'", rcpSeqNo, rcpResultCode);
                ACUtil.Log(false, LogLocation.StateManager, log);

                DoorItem.DoorState state = DoorItem.DoorState.Unknown;
                // An unrecognised result code skips that entrance, so its doors keep their current
                // state.
                switch (rcpResultCode)
                {
                    case 'A':
                        state = DoorItem.DoorState.Opened;
                        break;
                    case 'B':
                        state = DoorItem.DoorState.ForcedOpen;
                        break;
                    case 'O':
                        state = DoorItem.DoorState.PermanentOpen;
                        break;
                    case 'S':
                        state = DoorItem.DoorState.PermanentLocked;
                        break;
                    case 'T':
                        state = DoorItem.DoorState.OpenedTooLong;
                        break;
                    case 'Z':
                        state = DoorItem.DoorState.Closed;
                        break;
                    default:
                        continue;
                }

                // The sequence number takes the Gid position in the entrance id, giving the same
                // format the event manager builds; for example, LAC 2 and slot 3 give
                // "ENTR____00020003".
                string rcpId = string.Format("ENTR____{0:D4}{1:D4}", lacNo, rcpSeqNo);
                DoorControllerItem rcpItem = Array.Find(rcpItems, e => e.Id == rcpId);
                if (rcpItem == null)
                {
                    string message = string.Format("Failed to report status for entrance {0}", rcpId);
                    ACUtil.Log(true, LogLocation.StateManager, message);
                    continue;
                }

                // Every door of the entrance gets the slot's state, and each door's children are
                // reported along with it.
                foreach (DoorItem item in rcpItem.Children)
                {
                    item.State = state;
                    statusList.Add(item);
                    statusList.AddRange(item.Children);
                }
            }
            
            // All changes from the telegram go out as one batch; if nothing matched, nothing is
            // fired.
            ReportStatus(statusList);
        }

        /// <summary>
        /// SeenController runs first, so a controller that sends any event is marked online before
        /// its door state is updated.
        /// </summary>
        public void ProcessEventMessage(EventMessage ev, string sourceId, string rcpId)
        {
            // always do this no matter if the message is already known to be of interest
            SeenController(rcpId);

            // check for entrance online / offline state changes
            HandleControllerEventMessage(ev);

            // check for relevant door state changes
            HandleDoorEventMessage(ev, sourceId);
        }

        /// <summary>
        /// Going offline also takes every controller under the server offline and resets their
        /// doors to Unknown.
        /// </summary>
        public void SetServerOnlineOfflineState(bool online)
        {
            ServerItem serverItem = m_System.ConfigurationManager.ServerItem;
            serverItem.Connected = online;
            ReportStatus(serverItem);

            if (!online)
            {
                HandleServerOffline();
            }
        }

        #region implementation

        private void ReportStatus(ConfigurationItem configItem)
        {
            if (configItem == null)
            {
                return;
            }

            // notify state change
            FireStatesChanged(new List<ACState> { configItem.Status });
        }

        /// <summary>
        /// Collects the Status of each item into one notification and fires nothing for an empty
        /// input.
        /// </summary>
        private void ReportStatus(IEnumerable<ConfigurationItem> configItems)
        {
            List<ACState> states = new List<ACState>();
            foreach (var e in configItems)
            {
                states.Add(e.Status);
            }
            
            if (states.Count == 0)
            {
                return;
            }

            // notify state change
            FireStatesChanged(states);
        }

        private void HandleControllerEventMessage(EventMessage ev)
        {
            int lacNo = ev.HeaderInfo.LacNo;
            bool isOnline;

            // Messages 8 and 20500 mark the LAC's entrances offline, and 9 and 20501 mark them
            // online. Each case needs a nonzero LAC number.
            switch (ev.MessageNo)
            {
                // DC500 offline / online
                case 8:
                case 20500:
                    if (lacNo == 0)
                    {
                        // in a distributed DC500 system, no LAC number is passed
                        return;
                    }
                    isOnline = false;
                    break;

                // RMV (Raumueberwachung) 
                case 9:
                case 20501:
                    if (lacNo == 0)
                    {
                        // RMV seems to always pass LAC number 0
                        return;
                    }
                    isOnline = true;
                    break;
                
                // nothing to do, move on
                default:
                    return;
            }

            HandleLacOnlineOffline(lacNo, isOnline);
        }

        /// <summary>
        /// Maps door-related event numbers to a door state for the item named by sourceId. If no
        /// DoorItem has that id, an error is logged and no state changes.
        /// </summary>
        private void HandleDoorEventMessage(EventMessage ev, string sourceId)
        {
            string eventNo = ev.MessageNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
            
            DoorItem doorItem = m_System.ConfigurationManager.LookupItem<DoorItem>(sourceId);
            if (doorItem == null)
            {
                ACUtil.Log(true, LogLocation.StateManager, "Failed to find door item " + sourceId);
                return;
            }

            // Unmapped event numbers are logged at non-error level and leave the door state
            // unchanged.
            switch (eventNo)
            {
                    // AUT_DOOR_FORCED_OPEN
                case "40":
                    doorItem.State = DoorItem.DoorState.ForcedOpen;
                    break;

                    // AUT_DOOR_OPEN_TOO_LONG | AUT_RM_ALARM
                case "41":
                    doorItem.State = DoorItem.DoorState.OpenedTooLong;
                    break;

                    // AUT_DOOR_CLOSED
                case "42":
                    doorItem.State = DoorItem.DoorState.Closed;
                    break;

                case "43":
                case "61":
                case "190":
                    doorItem.State = DoorItem.DoorState.PermanentLocked;
                    break;

                case "62": 
                case "18176": 
                case "63": 
                case "18688": 
                    doorItem.State = DoorItem.DoorState.Opened;
                    break;

                case "45":
                case "191":
                case "64":
                    doorItem.State = DoorItem.DoorState.Closed;
                    break;

                case "44":
                case "46":
                    doorItem.State = DoorItem.DoorState.PermanentOpen;
                    break;
                
                
                default:
                    string msg = string.Format("Event for door ({0}) not mapped to any state: {1}", sourceId, ev.Telegram);
                    ACUtil.Log(false, LogLocation.StateManager, msg);
                    return;
            }

            // The door and its children are reported together so that dependent items refresh with
            // it.
            var itemsToReport = new List<ConfigurationItem> { doorItem };
            itemsToReport.AddRange(doorItem.Children);

            ReportStatus(itemsToReport);
        }

        /// <summary>
        /// Marks the entrance online when it is seen sending events. A null or empty id, from a
        /// message with Gid 0, is ignored, and an already connected controller causes no report, so
        /// only an offline-to-online change is fired.
        /// </summary>
        private void SeenController(string rcpId)
        {
            if (string.IsNullOrEmpty(rcpId))
            {
                return;
            }

            DoorControllerItem controllerItem = m_System.ConfigurationManager.LookupItem<DoorControllerItem>(rcpId);
            if (controllerItem == null)
            {
                ACUtil.Log(true, LogLocation.StateManager, "Failed to find door controller item " + rcpId);
                return;
            }

            if (controllerItem.Connected)
            {
                return;
            }

            UpdateControllerStatus(new[] { controllerItem }, true);
        }

        private void HandleLacOnlineOffline(int lacNo, bool online)
        {
            var rcpItems = m_System.ConfigurationManager.GetEntrancesOfLac(lacNo);
            UpdateControllerStatus(rcpItems, online);
        }

        private void HandleServerOffline()
        {
            ServerItem serverItem = m_System.ConfigurationManager.ServerItem;
            UpdateControllerStatus(serverItem.Children, false);
        }

        /// <summary>
        /// Sets Connected on every controller and gathers each controller, its doors and their
        /// children into one report. Doors are reset to Unknown only when going offline; coming
        /// online keeps their last state.
        /// </summary>
        private void UpdateControllerStatus(IEnumerable<DoorControllerItem> rcpItems, bool online)
        {
            List<ConfigurationItem> statusList = new List<ConfigurationItem>();
            
            foreach (var controller in rcpItems)
            {
                controller.Connected = online;
                statusList.Add(controller);
                foreach (DoorItem door in controller.Children)
                {
                    if (!online)
                    {
                        door.State = DoorItem.DoorState.Unknown;
                    }
                    statusList.Add(door);
                    statusList.AddRange(door.Children);
                }
            }

            ReportStatus(statusList);
        }

        private static string GetFormattedTelegram(string telegram)
        {
            int startOfTelegram = telegram.IndexOf('@');
            if (startOfTelegram == -1)
            {
                return null;
            }

            string formatted = telegram.Substring(startOfTelegram);
            if (formatted.Length < 3) // telegram is cut off before the lac number, probably due to an issue with the LAC itself
            {
                return null;
            }

            return formatted;
        }
        #endregion
    }
}
