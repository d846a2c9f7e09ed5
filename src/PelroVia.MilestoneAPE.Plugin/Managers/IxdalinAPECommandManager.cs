using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using PelroVia.MilestoneAPE.Plugin.Managers.ConfigProviders;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Managers
{
    /// <summary>
    /// Maps access-control commands to the service and tracks pending video verification requests,
    /// at most one per controller name, until they are answered, cancelled or expired.
    /// </summary>
    public class IxdalinAPECommandManager : ACCommandManager
    {
        private readonly ISystem m_System;
        private readonly Dictionary<string, VideoVerificationRequest> m_Requests; //tied to the controllers
        private readonly Timer m_RequestsCleanupTimer;
        private readonly object m_Lock = new object();

        internal IxdalinAPECommandManager(ISystem system)
        {
            m_System = system;

            // periodically remove expired requests
            m_RequestsCleanupTimer = new Timer(30000) { AutoReset = false }; // check every 30 seconds
            // AutoReset is off so one check never overlaps the next. ExpireRequests restarts the
            // timer itself, so each check starts 30 s after the previous one finished.
            m_RequestsCleanupTimer.Elapsed += ExpireRequests;
            m_RequestsCleanupTimer.Start();

            m_Requests = new Dictionary<string, VideoVerificationRequest>();
        }

        public void HandleVideoVerificationRequest(VideoVerificationRequest request)
        {
            var formattedEntranceName = DeviceConfigProvider.GetFormattedEntranceName(request.EntranceName);

            // Entrances are matched by their formatted name. A request for an unknown entrance is
            // logged and dropped, not queued.
            var controller = m_System.ConfigurationManager.GetEntrances().FirstOrDefault(e => e.Name == formattedEntranceName);
            if (controller == null)
            {
                var logMessage = string.Format("Entrance for ViVRequest with id {0} for person {1} at {2} not found",
                    request.ViVClientId, request.PersonId, formattedEntranceName);
                ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                return;
            }

            lock (m_Lock)
            {
                if (m_Requests.ContainsKey(controller.Name))
                {
                    var logMessage = string.Format("ViVRequest with id {0} for person {1} at {2} already exists, replacing...",
                        request.ViVClientId, request.PersonId, formattedEntranceName);
                    ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                }

                // The indexer overwrites, so a newer request at the same controller replaces the
                // pending one.
                m_Requests[controller.Name] = request;
            }
        }

        public void HandleVideoVerificationCancel(int clientId)
        {
            var entriesToRemove = new List<string>();
            lock (m_Lock)
            {
                // Matches are only collected here, because removing from the dictionary while
                // enumerating it would throw.
                foreach (var entry in m_Requests)
                {
                    var unitId = entry.Key;
                    var request = entry.Value;

                    // Every entry with this client id is cancelled, not just the first one.
                    if (request.ViVClientId == clientId)
                    {
                        var logMessage = string.Format("Canceling ViVRequest with id {0} for person {1} at {2}...",
                            request.ViVClientId, request.PersonId, request.EntranceName);
                        ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                        entriesToRemove.Add(unitId);
                    }
                }

                if (entriesToRemove.Count == 0)
                {
                    var logMessage = string.Format("Can't cancel ViVRequest with id {0}, entry not found", clientId);
                    ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                }
                else
                {
                    foreach (var unitId in entriesToRemove)
                    {
                        m_Requests.Remove(unitId);
                    }
                }
            }
        }

        #region implementation ACCommandManager

        public override ACCommandResult ExecuteCommand(string deviceId, string commandTypeId)
        {
            string logMessage = string.Format("Received execute command '{0}' for device '{1}'",
                commandTypeId, deviceId);
            ACUtil.Log(false, LogLocation.CommandManager, logMessage);

            APEMilestoneCommand command;
            switch (commandTypeId)
            {
                case DoorCommandId.OpenOnce:
                    command = APEMilestoneCommand.OpenOnce;
                    break;
                case DoorCommandId.SetPermanentOpenMode:
                    command = APEMilestoneCommand.SetPermanentOpen;
                    break;
                case DoorCommandId.SetNormal:
                    command = APEMilestoneCommand.SetNormalMode;
                    break;
                case DoorCommandId.Lock:
                    command = APEMilestoneCommand.Lock;
                    break;
                case DoorCommandId.Unlock:
                    command = APEMilestoneCommand.Unlock;
                    break;
                case VideoVerificationCommandId.GrantAccess:
                case VideoVerificationCommandId.DenyAccess:
                    {
                        var grantAccess = commandTypeId == VideoVerificationCommandId.GrantAccess;
                        // Verification answers return here and never reach SendCommand below.
                        return HandleVideoVerificationCommand(deviceId, grantAccess);
                    }
                default:
                    logMessage = string.Format("Command '{0}' is not supported", commandTypeId);
                    ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                    return new ACCommandResult(false, Properties.Resources.CommandUnsupported);
            }

            var service = m_System.ConnectionManager.ServiceClient.GetCommandService();
            var result = service.SendCommand(command, deviceId);
            if (!result.Success)
            {
                return new ACCommandResult(false, result.ErrorMessage);
            }

            return new ACCommandResult(true);
        }

        #endregion

        #region private methods

        private ACCommandResult HandleVideoVerificationCommand(string deviceId, bool grantAccess)
        {
            var doorItem = m_System.ConfigurationManager.LookupItem<Configurations.DoorItem>(deviceId);
            if (doorItem == null)
            {
                var logMessage = string.Format("Failed to answer ViVRequest, door {0} not found", deviceId);
                ACUtil.Log(true, LogLocation.CommandManager, logMessage);
                return new ACCommandResult(false, Properties.Resources.CommandUnsupported);
            }

            var deviceItem = doorItem.Parent;
            if (deviceItem == null)
            {
                var logMessage = string.Format("Failed to answer ViVRequest, controller for door {0} not found", deviceId);
                ACUtil.Log(true, LogLocation.CommandManager, logMessage);
                return new ACCommandResult(false, Properties.Resources.CommandUnsupported);
            }

            lock (m_Lock)
            {
                //the ViV event has no events for other controllers/doors, thus it's enough to use the controller as key
                VideoVerificationRequest request;
                // The key here is the name of the door's parent. It must equal the entrance name
                // used when the request was stored, or the lookup fails.
                if (!m_Requests.TryGetValue(deviceItem.Name, out request))
                {
                    var logMessage = string.Format("ViVRequest for controller {0} not found", deviceItem.Name);
                    ACUtil.Log(false, LogLocation.CommandManager, logMessage);
                    return new ACCommandResult(false, Properties.Resources.CommandViVRequestNotFound);
                }

                // The service call stays inside the lock, so a cancel or expiry cannot remove the
                // request while it is being answered.
                var service = m_System.ConnectionManager.ServiceClient.GetCommandService();
                var result = service.AnswerVideoVerificationRequest(request.ViVClientId, grantAccess);
                if (!result.Success)
                {
                    var logMessage = string.Format("Failed to answer {0}: {1}", request, result.ErrorMessage);
                    ACUtil.Log(true, LogLocation.CommandManager, logMessage);
                    return new ACCommandResult(false, result.ErrorMessage);
                }

                ACUtil.Log(false, LogLocation.CommandManager, request + " handled successfully");
                // The request is removed only after a successful answer. On failure it stays, so
                // the answer can be retried until it expires.
                m_Requests.Remove(deviceItem.Name);
                return new ACCommandResult(true);
            }
        }

        private void ExpireRequests(object sender, ElapsedEventArgs e)
        {
            // now is read once, so every entry in this pass is judged against the same UTC
            // instant.
            var now = DateTime.UtcNow;

            try
            {
                lock (m_Lock)
                {
                    // collect all entries to remove
                    var entriesToRemove = new List<string>();
                    foreach (var entry in m_Requests)
                    {
                        var unitId = entry.Key;
                        var request = entry.Value;
                        // RequestTimeout is in milliseconds, so a timeout of 45000 expires 45 s
                        // after TimeStamp. Because checks run every 30 s, an expired request can
                        // stay answerable for up to about 30 s longer.
                        var expirationDate = request.TimeStamp.AddMilliseconds(request.RequestTimeout);

                        if (now >= expirationDate)
                        {
                            entriesToRemove.Add(unitId);
                        }
                    }

                    // do the actual removal outside of the list loop
                    foreach (var unitId in entriesToRemove)
                    {
                        m_Requests.Remove(unitId);
                    }
                }
            }
            finally
            {
                // Restarting in finally keeps the cleanup running even if a check throws. Without
                // it, expired requests would never be removed again.
                m_RequestsCleanupTimer.Start();
            }
        }

        #endregion
    }
}
