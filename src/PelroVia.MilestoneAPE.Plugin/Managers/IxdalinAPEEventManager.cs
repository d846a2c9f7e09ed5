/*
 * Turns messages from the access-control client into events for the Milestone access control
 * framework and passes state-relevant messages to the state manager. HandleEventMessage sends
 * device and entrance status telegrams straight to the state manager. Event and client messages
 * become an ACEvent, which is fired through FireEventsOccurred and then handed to
 * ProcessEventMessage together with source and entrance ids built from the message header. Video
 * verification requests are matched to a door or access point by entrance name. Server connect and
 * disconnect events are raised against the server item, and person changes are forwarded to the
 * credential holder manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using VideoOS.Platform.AccessControl.Plugin;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using PelroVia.MilestoneAPE.Plugin.Configurations;
using PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
    public class IxdalinAPEEventManager : ACEventManager
    {
        #region Constants

        /// <summary>
        /// These are the event numbers the indicate an access was granted trought a door (door statuses expected).
        /// </summary>
        public static readonly List<string> DoorEventNos = new List<string>()
        {
            "40",
            "41",
            "42",
            "43",
            "44",
            "45",
            "46",
            "61",
            "62",
            "63",
            "64",
            "65",
            "190",
            "191",
            "18176",
            "18688"
        };

        /// <summary>
        /// These are the event categories that indicate an access request being either granted or rejected (EventText header messageNo)
        /// </summary>
        public static readonly int[] AccessEventCategories = new int[]
        {
            5,
            7,
        };
        public static readonly int[] DeniedEventCategories = new int[]
        {
            8,
        };

        #endregion
        
        /// <summary>
        /// Shared system object that gives access to the configuration, state and credential holder
        /// managers; it is set once by the constructor.
        /// </summary>
        private readonly ISystem m_System;

        
        internal IxdalinAPEEventManager(ISystem system)
        {
            m_System = system;
        }

        public void HandleEventMessage(EventMessage ev)
        {
            // The two status message types are handed off and return early, so they never produce
            // an ACEvent; any unlisted message type is dropped without logging.
            switch (ev.HeaderInfo.MessageType)
            {
                case MessageType.DeviceStatus:
                    ACUtil.Log(false, LogLocation.EventManager, "Handling LAC status event...");
                    m_System.StateManager.ProcessLacStatus(ev);
                    return;
                case MessageType.EntranceStatus:
                    ACUtil.Log(false, LogLocation.EventManager, "Handling device status event...");
                    m_System.StateManager.ProcessDeviceStatus(ev);
                    return;

                case MessageType.EventMessage:
                    ACUtil.Log(false, LogLocation.EventManager, "Handling event message...");
                    break;

                case MessageType.ClientMessage:
                    ACUtil.Log(false, LogLocation.EventManager, "Handling client message...");
                    break;

                default:
                    return;
            }

            // prepare event source info
            string sourceId = GetSourceId(ev);
            // Null when the header Gid is 0; the state manager ignores a null entrance id.
            string rcpId = GetRcpId(ev);

            // and finally send the event out to the Milestone event server
            string eventId = Guid.NewGuid().ToString();
            // Invariant culture keeps the event number a plain digit string such as "40", the form
            // used by DoorEventNos and the state manager's door mapping.
            string eventNo = ev.MessageNo.ToString(CultureInfo.InvariantCulture);
            DateTime timestamp = ev.TimeStamp;
            string text = GetEventText(ev);
            string formatted = text;
            string source = text;
            List<string> actors = new List<string>();
            // A PersonId of -1 means no person, so the actor list stays empty in that case.
            if (ev.PersonInfo != null && ev.PersonInfo.PersonId != -1)
            {
                actors.Add(ev.PersonInfo.PersonId.ToString(CultureInfo.InvariantCulture));
            }
            List<string> affects = new List<string>();
            List<ACProperty> properties = new List<ACProperty>();

            // Only a nonzero LAC number is attached; with LAC 0, GetSourceId attributes the event
            // to the server item.
            if (ev.HeaderInfo.LacNo != 0)
            {
                properties.Add(new ACProperty(Resources.LacNoProperty, ev.HeaderInfo.LacNo.ToString(CultureInfo.InvariantCulture)));
            }

            ACEvent acEvent = new ACEvent(eventId, eventNo, sourceId, timestamp, formatted, source, actors, affects, properties);

            // The event is fired before state processing, so it is still reported if the state
            // manager later fails to find the matching item.
            FireEventsOccurred(new ACEvent[] { acEvent });

            m_System.StateManager.ProcessEventMessage(ev, sourceId, rcpId);
        }

        public void HandleVideoVerificationRequest(VideoVerificationRequest request)
        {
            // get the entrance corresponding to the verification request
            string formattedEntrance = DeviceConfigProvider.GetFormattedEntranceName(request.EntranceName);
            // Entrances are matched on the formatted name, and the first match wins.
            DoorControllerItem entrance = m_System.ConfigurationManager.GetEntrances().FirstOrDefault(e => e.Name == formattedEntrance);
            if (entrance == null)
            {
                string message = string.Format("Failed to find controller with name {0}", formattedEntrance);
                ACUtil.Log(true, LogLocation.EventManager, message);
                return;
            }

            // Only the entrance's first door is considered.
            DoorItem door = entrance.Children.FirstOrDefault();
            if (door == null)
            {
                string message = string.Format("Failed to find door for controller with name {0}", formattedEntrance);
                ACUtil.Log(true, LogLocation.EventManager, message);
                return;
            }

            // build up the event
            string eventId = Guid.NewGuid().ToString();
            string eventNo = EventTypeId.VideoVerificationRequest;
            // The door id is the fallback source when the direction is neither Enter nor Exit or
            // no reader of the needed parity exists.
            string sourceId = door.Id;

            switch (request.AccessDirection)
            {
                // get a sample access point that allows the indicated direction
                case ViVAccessDirection.Enter:
                    // Odd reader numbers count as entry readers and even ones as exit readers; for
                    // example, reader 3 serves Enter and reader 4 serves Exit.
                    var accessPoint = door.Children.FirstOrDefault(e => e.ReaderNo % 2 != 0);
                    if (accessPoint != null)
                    {
                        sourceId = accessPoint.Id;
                    }
                    break;

                case ViVAccessDirection.Exit:
                    var accessPoint2 = door.Children.FirstOrDefault(e => e.ReaderNo % 2 == 0);
                    if (accessPoint2 != null)
                    {
                        sourceId = accessPoint2.Id;
                    }
                    break;
            }

            DateTime timestamp = request.TimeStamp;
            string text = Resources.EventViVRequest;
            string formatted = text;

            // The person id is always listed as the actor, and the chosen door or access point is
            // the affected item.
            List<string> actors = new List<string> { request.PersonId.ToString(CultureInfo.InvariantCulture) };
            List<string> affects = new List<string> { sourceId };
            List<ACProperty> properties = new List<ACProperty>() { GetDirectionProperty(request.AccessDirection) };

            // and send it out
            ACEvent acEvent = new ACEvent(eventId, eventNo, sourceId, timestamp, text, formatted, actors, affects, properties);
            FireEventsOccurred(new ACEvent[] { acEvent });
        }

        public void HandlePersonChanged(PersonChange personChange)
        {
            // just forward the notification, all the handling is there
            m_System.CredentialHolderManager.OnPersonChanged(personChange);
        }

        /// <summary>
        /// Raises a connected or disconnected event on the server item, timestamped with the
        /// current UTC time; no actors are attached.
        /// </summary>
        public void FireServerOnlineOfflineEvent(bool online)
        {
            string eventId = Guid.NewGuid().ToString();
            string eventNo = online ? EventTypeId.ServerConnected : EventTypeId.ServerDisconnected;
            string sourceId = m_System.ConfigurationManager.ServerItem.Id;
            DateTime timestamp = DateTime.UtcNow;
            string text = online ? Resources.EventServerConnected : Resources.EventServerDisconnected;
            string formatted = text;

            List<string> actors = new List<string>();
            List<string> affects = new List<string> { sourceId };
            List<ACProperty> properties = new List<ACProperty>();

            ACEvent acEvent = new ACEvent(eventId, eventNo, sourceId, timestamp, text, formatted, actors, affects, properties);
            FireEventsOccurred(new ACEvent[] { acEvent });
        }

        /// <summary>
        /// Builds the event source id from the header, in order of precedence. If either LAC or Gid
        /// is 0, the server item is the source. A nonzero Did gives a reader id; otherwise a
        /// nonzero DoorNo gives a door id; otherwise the entrance id is used. Example: LAC 2, Gid
        /// 15, Did 3 gives "RDR_000200150003". With Did 0 and DoorNo 1, the result is
        /// "DOOR000200150001". With both 0, it is "ENTR____00020015".
        /// </summary>
        private string GetSourceId(EventMessage ev)
        {
            int lac = ev.HeaderInfo.LacNo;
            int gid = ev.HeaderInfo.Gid;

            if (lac == 0 || gid == 0)
            {
                return m_System.ConfigurationManager.ServerItem.Id;
            }

            int rdr = ev.HeaderInfo.Did;
            if (rdr != 0)
            {
                return string.Format("RDR_{0:D4}{1:D4}{2:D4}", lac, gid, rdr);
            }

            int door = ev.HeaderInfo.DoorNo;
            if (door != 0)
            {
                return string.Format("DOOR{0:D4}{1:D4}{2:D4}", lac, gid, door);
            }

            return string.Format("ENTR____{0:D4}{1:D4}", lac, gid);
        }

        /// <summary>
        /// Returns the entrance id in the same format as the entrance fallback of GetSourceId; for
        /// example, LAC 2, Gid 15 gives "ENTR____00020015". Unlike GetSourceId, only Gid is
        /// checked, so LAC 0 still yields an id.
        /// </summary>
        private static string GetRcpId(EventMessage ev)
        {
            int lac = ev.HeaderInfo.LacNo;
            int gid = ev.HeaderInfo.Gid;

            if (gid == 0)
            {
                // don't show SW event sources
                return null;
            }

            return string.Format("ENTR____{0:D4}{1:D4}", lac, gid);
        }

        private static ACProperty GetDirectionProperty(ViVAccessDirection accessDirection)
        {
            switch (accessDirection)
            {
                case ViVAccessDirection.Exit:
                    return new ACProperty(Resources.ViVDirectionProperty, Resources.ViVDirectionExit);
                case ViVAccessDirection.Enter:
                    return new ACProperty(Resources.ViVDirectionProperty, Resources.ViVDirectionEntry);
                default:
                    return new ACProperty(Resources.ViVDirectionProperty, Resources.ViVDirectionUnknown);
            }
        }

        /// <summary>
        /// Fills '@' placeholders left to right with successive characters of the person's
        /// ExtendedData. Once that data runs out, the remaining placeholders become spaces, so the
        /// text length never changes. Example: "Card @@@" with extended data "12" becomes "Card 12
        /// ".
        /// </summary>
        private static string GetEventText(EventMessage ev)
        {
            // first, check if event text has all the variables replaced
            if (!ev.EventText.Contains("@"))
            {
                return ev.EventText;
            }

            // the new New message variables are marked with '@'
            StringBuilder msg = new StringBuilder(ev.EventText);
            string extendedData = (ev.PersonInfo == null || string.IsNullOrEmpty(ev.PersonInfo.ExtendedData)) ? string.Empty : ev.PersonInfo.ExtendedData;
            int j = 0;
            for (int i = 0; i < msg.Length; ++i)
            {
                if (msg[i] == '@')
                {
                    char c = ' ';
                    if (j < extendedData.Length)
                    {
                        c = extendedData[j];
                        ++j;
                    }
                    msg[i] = c;
                }
            }
            return msg.ToString();
        }
    }
}
