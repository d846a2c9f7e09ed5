/*
 * Reads LACs, entrances, doors and readers from an IAPEConfigService and turns them into a flat
 * list of access control elements: one server, a door controller per entrance, a door per active
 * door and an access point per active reader. Each door finds its entrance, and each reader its
 * active door, by matching LacNo and RcpNo, and each child element carries its parent's Id.
 * GetACElements first calls ReadConfiguration to fill the list properties, then reports one unit
 * of work after each of five stages. It returns an empty array as soon as cancellation is seen.
 * The read lists stay on the instance until ClearConfiguration drops them.
 */
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.AccessControl;
using VideoOS.Platform.AccessControl.Elements;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders
{
    public class DeviceConfigProvider : ConfigProvider
    {
        /// <summary>
        /// Created once per instance, so the server element keeps the same Id across calls on this
        /// provider but differs between instances.
        /// </summary>
        private readonly string m_ServerId = Guid.NewGuid().ToString();
        /// <summary>
        /// Volatile so that reads from other threads see the latest value. It is true only after a
        /// read that finished without cancellation.
        /// </summary>
        private volatile bool m_Initialized;
        public bool Initialized => m_Initialized;

        public List<Lac> Lacs { get; private set; }
        public List<Entrance> Entrances { get; private set; }
        public List<Door> Doors { get; private set; }
        public List<Reader> Readers { get; private set; }

        // performs work reporting: Read devices: 1, Process entrances: 1, Process doors: 1, Process readers: 1, Build hierarchy: 1
        public override int TotalWork => 5;

        /// <summary>
        /// Returns all ape devices formatted as ac elements
        /// </summary>
        public override IEnumerable<ACElement> GetACElements(IAPEConfigService configService,
                                                             CancellationToken cancellationToken)
        {
            // A cancelled read can leave some lists null, but the token stays cancelled, so the
            // check below returns before any list is used.
            ReadConfiguration(configService, cancellationToken);

            // Each stage reports one unit, and the five stages match TotalWork. Any cancellation
            // discards everything built so far.
            if (!SimulateProgress(1, Resources.ConfigReadDevices, cancellationToken))
            {
                return new ACElement[0];
            }

            var doorControllers = new List<ACElement>();
            foreach (Entrance apeEntrance in Entrances)
            {
                // Entrances with a LacNo of zero or below are logged and produce no door
                // controller.
                if (apeEntrance.LacNo <= 0)
                {
                    string logMessage = $"Entrance {apeEntrance.Id} has invalid LacNo ({apeEntrance.LacNo})";
                    ACUtil.Log(false, LogLocation.ConfigurationManager, logMessage);
                    continue;
                }

                string doorControllerName = GetFormattedEntranceName(apeEntrance.Name);
                // The controller takes the entrance's own Id, which is the Id that doors later use
                // as their parent.
                ACElement doorController = CreateDoorControllerElement(apeEntrance.Id,
                                                                       doorControllerName,
                                                                       apeEntrance.LacNo);
                doorControllers.Add(doorController);
            }

            if (!SimulateProgress(1, Resources.ConfigProcessEntrances, cancellationToken))
            {
                return new ACElement[0];
            }

            var doorElements = new List<ACElement>();
            foreach (Door apeDoor in Doors)
            {
                if (!apeDoor.IsActive)
                {
                    continue;
                }

                // The first entrance with the same LacNo and RcpNo wins, so any later duplicates
                // are never used as parents. A door with no match is logged and dropped.
                Entrance parentEntrance = Entrances.FirstOrDefault(e => e.LacNo == apeDoor.LacNo
                                                                       && e.RcpNo == apeDoor.RcpNo);

                if (parentEntrance == null)
                {
                    var doorMessage = $"Failed to find parent for door {apeDoor.Id}";
                    ACUtil.Log(false, LogLocation.ConfigurationManager, doorMessage);
                    continue;
                }

                string doorName = GetFormattedDoorName(parentEntrance.Name);
                ACElement door = CreateDoorElement(apeDoor.Id,
                                                   doorName,
                                                   parentEntrance.Id,
                                                   apeDoor.DoorNo);
                doorElements.Add(door);
            }

            if (!SimulateProgress(1, Resources.ConfigProcessDoors, cancellationToken))
            {
                return new ACElement[0];
            }

            var accessPoints = new List<ACElement>();
            foreach (Reader apeReader in Readers)
            {
                if (!apeReader.IsActive)
                {
                    continue;
                }

                // Only active doors can be parents, so a reader whose matching door is inactive is
                // logged and dropped, the same as a reader with no match.
                Door parentDoor = Doors.FirstOrDefault(e => e.LacNo == apeReader.LacNo
                                                            && e.RcpNo == apeReader.RcpNo
                                                            && e.IsActive);

                if (parentDoor == null)
                {
                    string readerMessage = $"Failed to find parent for reader {apeReader.Id}";
                    ACUtil.Log(false, LogLocation.ConfigurationManager, readerMessage);
                    continue;
                }

                string readerName = GetFormattedReaderName(apeReader.ReaderNo);
                ACElement accessPoint = CreateAccessPointElement(apeReader.Id,
                                                                 readerName,
                                                                 parentDoor.Id,
                                                                 apeReader.ReaderNo);
                accessPoints.Add(accessPoint);
            }

            if (!SimulateProgress(1, Resources.ConfigProcessReaders, cancellationToken))
            {
                return new ACElement[0];
            }

            // The order is server, controllers, doors, then access points, so each door and access
            // point comes after its parent in the returned list.
            var acElements = new List<ACElement>();
            acElements.Add(CreateServerElement());
            acElements.AddRange(doorControllers);
            acElements.AddRange(doorElements);
            acElements.AddRange(accessPoints);

            // Logs one "Id: Name" line per element before the final progress step.
            var sb = new StringBuilder("AC elements summary:");
            sb.AppendLine();
            foreach (ACElement element in acElements)
            {
                sb.AppendFormat("{0}: {1}", element.Id, element.Name);
                sb.AppendLine();
            }
            ACUtil.Log(false, LogLocation.ConfigurationManager, sb.ToString());

            if (!SimulateProgress(1, Resources.ConfigBuildHierarchy, cancellationToken))
            {
                return new ACElement[0];
            }

            return acElements;
        }

        /// <summary>
        /// Initialized becomes true only if the token was not cancelled by the end of the read. A
        /// cancelled read still keeps whichever lists it had already stored.
        /// </summary>
        public void ReadConfiguration(IAPEConfigService service,
                                      CancellationToken cancellationToken)
        {
            ReadDevices(service, cancellationToken);

            m_Initialized = !cancellationToken.IsCancellationRequested;
        }

        /// <summary>
        /// Drops all read lists and marks the provider uninitialized. GetACElements reads the lists
        /// again on its next call.
        /// </summary>
        public void ClearConfiguration()
        {
            Lacs = null;
            Entrances = null;
            Doors = null;
            Readers = null;

            m_Initialized = false;
        }

        /// <summary>
        /// Builds the controller name from the entrance name followed by the RCP label in
        /// parentheses.
        /// </summary>
        public static string GetFormattedEntranceName(string apeEntranceName)
        {
            return string.Format("{0} ({1})",
                                 apeEntranceName,
                                 Resources.DeviceRcpName);
        }

        /// <summary>
        /// Doors reuse their parent entrance's name, so a door and its controller differ only in
        /// the label in parentheses.
        /// </summary>
        public static string GetFormattedDoorName(string parentApeEntranceName)
        {
            return string.Format("{0} ({1})",
                                 parentApeEntranceName,
                                 Resources.DeviceDoorName);
        }

        /// <summary>
        /// Odd numbers are entry readers and even numbers are exit readers, and numbers above 2 get
        /// index 2. So 1 gives entry 1, 2 gives exit 1, 3 gives entry 2, 4 gives exit 2, and 5 or
        /// more still gives index 2.
        /// </summary>
        public static string GetFormattedReaderName(int readerNo)
        {
            bool isEntryReader = readerNo % 2 != 0;
            string direction = isEntryReader
                ? Resources.DeviceEntryReaderName
                : Resources.DeviceExitReaderName;
            string deviceIndex = (readerNo > 2) ? "2" : "1";
            return string.Format("{0} {1}", direction, deviceIndex);
        }

        /// <summary>
        /// Fetches the four lists in order, checking cancellation before each call, and stores each
        /// list as soon as it arrives.
        /// </summary>
        private void ReadDevices(IAPEConfigService service,
                                 CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            List<Lac> lacs;
            service.GetLacs(out lacs);
            ACUtil.Log(false, LogLocation.ConfigurationManager, $"LACs count: {lacs.Count}");

            Lacs = lacs;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            List<Entrance> entrances;
            service.GetEntrances(out entrances);
            ACUtil.Log(false, LogLocation.ConfigurationManager, $"RCPs count: {entrances.Count}");

            Entrances = entrances;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            List<Door> doors;
            service.GetDoors(out doors);
            ACUtil.Log(false, LogLocation.ConfigurationManager, $"Doors count: {doors.Count}");

            Doors = doors;

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            List<Reader> readers;
            service.GetReaders(out readers);
            ACUtil.Log(false, LogLocation.ConfigurationManager, $"Readers count: {readers.Count}");

            Readers = readers;
        }

        private ACElement CreateServerElement()
        {
            // The server element uses the per-instance Id and Definitions.ACProperties.Empty for
            // its properties.
            return new ACServer(m_ServerId,
                                      Resources.APEServerName,
                                      ACBuiltInIconKeys.Server,
                                      Definitions.ACProperties.Empty,
                                      TypeId.Server);
        }

        private static ACElement CreateDoorControllerElement(string doorControllerId,
                                                             string doorControllerName,
                                                             int lacNo)
        {
            // Each unit stores its hardware number as a single invariant-culture string property,
            // so the text does not depend on the server's locale.
            var properties = new[]
                             {
                                 new ACProperty(Resources.LacNoProperty,
                                                lacNo.ToString(CultureInfo.InvariantCulture))
                             };

            // Controllers sit at the top of the unit tree, with ParentId.Empty instead of a parent
            // Id.
            return new ACUnit(doorControllerId,
                              doorControllerName,
                              ACBuiltInIconKeys.Controller,
                              properties,
                              TypeId.DoorController,
                              ParentId.Empty);
        }

        private static ACElement CreateDoorElement(string doorId,
                                                   string doorName,
                                                   string parentId,
                                                   int doorNo)
        {
            var properties = new[]
                             {
                                 new ACProperty(Resources.DoorNoProperty,
                                                doorNo.ToString(CultureInfo.InvariantCulture))
                             };

            // parentId is the entrance Id, which matches the Id given to that entrance's door
            // controller.
            return new ACUnit(doorId,
                              doorName,
                              ACBuiltInIconKeys.Door,
                              properties,
                              TypeId.Door,
                              parentId);
        }

        private static ACElement CreateAccessPointElement(string accessPointId,
                                                          string accessPointName,
                                                          string doorId,
                                                          int readerNo)
        {
            var properties = new[]
                             {
                                 new ACProperty(Resources.ReaderNoProperty,
                                                readerNo.ToString(CultureInfo.InvariantCulture))
                             };

            // Access points hang under the door element whose Id is passed as doorId.
            return new ACUnit(accessPointId,
                              accessPointName,
                              ACBuiltInIconKeys.AccessPoint,
                              properties,
                              TypeId.AccessPoint,
                              doorId);
        }
    }
}
