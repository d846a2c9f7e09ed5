// Stand-in for the Ixdalin APE access-control server, which commands the door controllers (LACs) and is not rebuilt
// here. It hosts APE's four services over net.tcp for the site read from a plain file, keeps the Milestone clients
// that register and pushes to their event receivers what APE would send. It logs each call it gets.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace ApeServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ApeServer : IAPEEventService, IAPEConfigService, IAPEPersonService, IAPECommandService, IDisposable
    {
        #region Members

        private readonly TextWriter m_Log;
        private readonly ServiceHost m_Host;
        private readonly object m_Lock = new object();

        private readonly List<Lac> m_Lacs = new List<Lac>();
        private readonly List<Entrance> m_Entrances = new List<Entrance>();
        private readonly List<Door> m_Doors = new List<Door>();
        private readonly List<Reader> m_Readers = new List<Reader>();
        private readonly List<EventDefinition> m_EventDefinitions = new List<EventDefinition>();
        private readonly List<SitePerson> m_Persons = new List<SitePerson>();

        // registered Milestone clients: address -> port, and those whose notification has started
        private readonly Dictionary<string, int> m_Clients = new Dictionary<string, int>();
        private readonly HashSet<string> m_Notified = new HashSet<string>();
        private readonly Dictionary<int, VideoVerificationRequest> m_Requests = new Dictionary<int, VideoVerificationRequest>();
        private int m_LastViVClientId;

        private class SitePerson
        {
            public APEPerson Person;
            public string FirstName;
            public string LastName;
            public string PictureFile;
        }

        #endregion

        public ApeServer(string address, int port, string siteFile, TextWriter log)
        {
            m_Log = TextWriter.Synchronized(log);
            ReadSite(siteFile);

            m_Host = new ServiceHost(this, new Uri($"net.tcp://{address}:{port}/PelroVia/MilestoneAPE/"));
            var binding = new NetTcpBinding(SecurityMode.Transport);
            m_Host.AddServiceEndpoint(typeof(IAPEEventService), binding, "APEEventService");
            m_Host.AddServiceEndpoint(typeof(IAPEConfigService), binding, "APEConfigService");
            m_Host.AddServiceEndpoint(typeof(IAPEPersonService), binding, "APEPersonService");
            m_Host.AddServiceEndpoint(typeof(IAPECommandService), binding, "APECommandService");
            m_Host.Open();
        }

        public void Dispose()
        {
            m_Host.Abort();
        }

        #region Site file

        private void ReadSite(string siteFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(siteFile));
            foreach (string line in File.ReadAllLines(siteFile))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                string[] f = line.Split(';');
                switch (f[0])
                {
                    case "lac":
                        m_Lacs.Add(new Lac { LacNo = int.Parse(f[1]), Name = f[2] });
                        break;
                    case "entrance":
                        m_Entrances.Add(new Entrance { Id = f[1], Name = f[2], LacNo = int.Parse(f[3]), RcpNo = int.Parse(f[4]) });
                        break;
                    case "door":
                        m_Doors.Add(new Door { Id = f[1], LacNo = int.Parse(f[2]), RcpNo = int.Parse(f[3]), DoorNo = int.Parse(f[4]), IsActive = bool.Parse(f[5]) });
                        break;
                    case "reader":
                        m_Readers.Add(new Reader { Id = f[1], LacNo = int.Parse(f[2]), RcpNo = int.Parse(f[3]), ReaderNo = int.Parse(f[4]), IsActive = bool.Parse(f[5]) });
                        break;
                    case "event":
                        m_EventDefinitions.Add(new EventDefinition { EventNo = int.Parse(f[1]), Name = f[2], Category = int.Parse(f[3]), IsAlarm = bool.Parse(f[4]) });
                        break;
                    case "person":
                        var person = new SitePerson
                        {
                            Person = new APEPerson { PersonId = int.Parse(f[1]), PersonNo = int.Parse(f[2]), CardNo = long.Parse(f[3]), Company = f[6] },
                            FirstName = f[4],
                            LastName = f[5],
                            PictureFile = f.Length > 7 && f[7].Length > 0 ? Path.Combine(folder, f[7]) : null
                        };
                        person.Person.DisplayName = person.LastName + ", " + person.FirstName;
                        m_Persons.Add(person);
                        break;
                    default:
                        throw new InvalidDataException("Unknown site record: " + line);
                }
            }
        }

        #endregion

        #region IAPEEventService

        public bool RegisterMilestoneClient(string address, int port)
        {
            Log($"RegisterMilestoneClient({address}, {port})");
            lock (m_Lock)
            {
                m_Clients[address] = port;
                m_Notified.Remove(address);
            }
            return true;
        }

        public void StartEventNotification(string address)
        {
            Log($"StartEventNotification({address})");
            lock (m_Lock)
            {
                CheckRegistered(address);
                m_Notified.Add(address);
            }
        }

        public void RenewSubscription(string address, int port)
        {
            Log($"RenewSubscription({address}, {port})");
            lock (m_Lock)
            {
                CheckRegistered(address);
            }
        }

        public void UnregisterMilestoneClient(string address)
        {
            Log($"UnregisterMilestoneClient({address})");
            lock (m_Lock)
            {
                m_Clients.Remove(address);
                m_Notified.Remove(address);
            }
        }

        #endregion

        #region IAPEConfigService

        public bool GetLacs(out List<Lac> lacs)
        {
            Log("GetLacs()");
            lacs = m_Lacs;
            return true;
        }

        public bool GetEntrances(out List<Entrance> entrances)
        {
            Log("GetEntrances()");
            entrances = m_Entrances;
            return true;
        }

        public bool GetDoors(out List<Door> doors)
        {
            Log("GetDoors()");
            doors = m_Doors;
            return true;
        }

        public bool GetReaders(out List<Reader> readers)
        {
            Log("GetReaders()");
            readers = m_Readers;
            return true;
        }

        public bool GetEventDefinitions(out List<EventDefinition> eventDefinitions)
        {
            Log("GetEventDefinitions()");
            eventDefinitions = m_EventDefinitions;
            return true;
        }

        #endregion

        #region IAPEPersonService

        public bool GetPersonsOfLastName(string lastName, int limit, out IList<APEPerson> persons)
        {
            Log($"GetPersonsOfLastName({lastName}, {limit})");
            lock (m_Lock)
            {
                persons = m_Persons.Where(e => e.LastName.StartsWith(lastName, StringComparison.OrdinalIgnoreCase))
                                   .Take(limit)
                                   .Select(e => e.Person)
                                   .ToList();
            }
            return true;
        }

        public bool GetPersonOfId(int personId, out APEPerson person)
        {
            Log($"GetPersonOfId({personId})");
            lock (m_Lock)
            {
                person = FindPerson(personId)?.Person;
            }
            return person != null;
        }

        public Bitmap GetPersonPictureOfId(int personId, Size size)
        {
            Log($"GetPersonPictureOfId({personId}, {size.Width}x{size.Height})");
            string pictureFile = FindPerson(personId)?.PictureFile;
            if (pictureFile == null)
            {
                return null;
            }

            using (var picture = new Bitmap(pictureFile))
            {
                return new Bitmap(picture, size);
            }
        }

        #endregion

        #region IAPECommandService

        public APECommandResult SendCommand(APEMilestoneCommand command, string deviceId)
        {
            Log($"SendCommand({command}, {deviceId})");
            if (!m_Doors.Any(e => e.Id == deviceId && e.IsActive))
            {
                return new APECommandResult { Success = false, ErrorMessage = $"Unknown door {deviceId}" };
            }

            return new APECommandResult { Success = true };
        }

        public APECommandResult AnswerVideoVerificationRequest(int clientId, bool grant)
        {
            Log($"AnswerVideoVerificationRequest({clientId}, {(grant ? "granted" : "denied")})");
            lock (m_Lock)
            {
                if (!m_Requests.Remove(clientId))
                {
                    return new APECommandResult { Success = false, ErrorMessage = $"No video verification request {clientId}" };
                }
            }

            return new APECommandResult { Success = true };
        }

        #endregion

        #region What APE pushes to its Milestone clients

        /// <summary>
        /// An event message of a LAC's device: the entrance (Gid), its reader (Did) or door, and the person involved.
        /// </summary>
        public void PushEvent(int lacNo, int gid, int did, int doorNo, int messageNo, int personId = -1)
        {
            EventDefinition definition = m_EventDefinitions.FirstOrDefault(e => e.EventNo == messageNo);
            SitePerson person = FindPerson(personId);
            var message = new EventMessage
            {
                HeaderInfo = new HeaderInfo { MessageType = MessageType.EventMessage, LacNo = lacNo, Gid = gid, Did = did, DoorNo = doorNo },
                MessageNo = messageNo,
                TimeStamp = DateTime.UtcNow,
                EventText = definition?.Name ?? $"Event {messageNo}",
                PersonInfo = new PersonInfo { PersonId = person?.Person.PersonId ?? -1, ExtendedData = person?.Person.DisplayName },
                Telegram = string.Empty
            };
            Push(e => e.PublishEvent(message));
        }

        /// <summary>
        /// A LAC's status telegram: its letter ('A' is LAC 1) and its flag, 'D' when it is offline.
        /// </summary>
        public void PushLacStatus(int lacNo, char flag)
        {
            PushTelegram(MessageType.DeviceStatus, $"@{LacLetter(lacNo)}{flag}");
        }

        /// <summary>
        /// A LAC's entrance status telegram: after the LAC's letter, a flag and a sequence number, two characters for
        /// each of the RCPs 1 to 8, the first its door's code (A open, B forced open, O permanently open, S locked,
        /// T open too long, Z closed).
        /// </summary>
        public void PushEntranceStatus(int lacNo, string codes)
        {
            string rcps = string.Concat(codes.PadRight(8, '-').Select(e => e + "0"));
            PushTelegram(MessageType.EntranceStatus, $"@{LacLetter(lacNo)}000{rcps}");
        }

        public int PushVideoVerificationRequest(int personId, ViVAccessDirection direction, int timeout, string entranceName)
        {
            VideoVerificationRequest request;
            lock (m_Lock)
            {
                request = new VideoVerificationRequest
                {
                    ViVClientId = ++m_LastViVClientId,
                    PersonId = personId,
                    EntranceName = entranceName,
                    AccessDirection = direction,
                    TimeStamp = DateTime.UtcNow,
                    RequestTimeout = timeout
                };
                m_Requests.Add(request.ViVClientId, request);
            }
            Push(e => e.VideoVerificationRequest(request));
            return request.ViVClientId;
        }

        public void PushVideoVerificationCancel(int clientId)
        {
            lock (m_Lock)
            {
                m_Requests.Remove(clientId);
            }
            Push(e => e.VideoVerificationCanceled(clientId));
        }

        /// <summary>
        /// Changes a person's first name, last name or company and tells the clients.
        /// </summary>
        public void ChangePerson(int personId, string field, string value)
        {
            lock (m_Lock)
            {
                SitePerson person = FindPerson(personId) ?? throw new ArgumentException($"No person {personId}");
                switch (field)
                {
                    case "firstname":
                        person.FirstName = value;
                        break;
                    case "lastname":
                        person.LastName = value;
                        break;
                    case "company":
                        person.Person.Company = value;
                        break;
                    default:
                        throw new ArgumentException($"No field {field}: firstname, lastname or company");
                }
                person.Person.DisplayName = person.LastName + ", " + person.FirstName;
            }
            Push(e => e.PersonChanged(new PersonChange { PersonId = personId }));
        }

        /// <summary>
        /// Drops every registered client and tells it so.
        /// </summary>
        public void UnregisterClients()
        {
            Push(e => e.MilestoneClientUnregistered());
            lock (m_Lock)
            {
                m_Clients.Clear();
                m_Notified.Clear();
            }
        }

        public void Ping()
        {
            Push(e => e.Ping());
        }

        #endregion

        #region Utils

        private void PushTelegram(MessageType messageType, string telegram)
        {
            var message = new EventMessage
            {
                HeaderInfo = new HeaderInfo { MessageType = messageType },
                TimeStamp = DateTime.UtcNow,
                EventText = string.Empty,
                Telegram = telegram
            };
            Push(e => e.PublishEvent(message));
        }

        private void Push(Action<IAPEEventReceiver> call)
        {
            KeyValuePair<string, int>[] clients;
            lock (m_Lock)
            {
                clients = m_Clients.Where(e => m_Notified.Contains(e.Key)).ToArray();
            }

            if (clients.Length == 0)
            {
                Log("No Milestone client to notify");
            }

            foreach (var client in clients)
            {
                var address = new EndpointAddress($"net.tcp://{client.Key}:{client.Value}/PelroVia/MilestoneAPE/APEEventReceiver");
                var factory = new ChannelFactory<IAPEEventReceiver>(new NetTcpBinding(SecurityMode.Transport), address);
                try
                {
                    call(factory.CreateChannel());
                    factory.Close();
                    Log($"Notified {client.Key}:{client.Value}");
                }
                catch (Exception ex)
                {
                    factory.Abort();
                    Log($"Failed to notify {client.Key}:{client.Value}: {ex.Message}");
                }
            }
        }

        private void CheckRegistered(string address)
        {
            if (!m_Clients.ContainsKey(address))
            {
                throw new FaultException($"Client {address} is not registered");
            }
        }

        private SitePerson FindPerson(int personId)
        {
            return m_Persons.FirstOrDefault(e => e.Person.PersonId == personId);
        }

        private static char LacLetter(int lacNo)
        {
            return (char)('@' + lacNo);
        }

        private void Log(string message)
        {
            m_Log.WriteLine("{0:HH:mm:ss.fff} APE: {1}", DateTime.Now, message);
        }

        #endregion
    }
}
