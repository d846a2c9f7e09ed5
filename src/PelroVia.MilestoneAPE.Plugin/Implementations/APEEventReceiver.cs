/*
 * Receives incoming service calls carrying events, video verification requests and cancellations,
 * person changes, client deregistration and pings. Each call first checks its input and logs it,
 * then hands the work to the event, command or connection manager of the injected system. Invalid
 * input and a missing system both end in a log entry and an early return, so nothing is thrown
 * back to the caller. Ping needs no system and only logs.
 */
using System;
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts;
using PelroVia.MilestoneAPE.Client.Contracts.Data;
using PelroVia.MilestoneAPE.Plugin.Definitions;
using VideoOS.Platform.AccessControl.Plugin;

namespace PelroVia.MilestoneAPE.Plugin.Implementations
{
    /// <summary>
    /// A single instance serves every call and handles one call at a time, so the handlers below
    /// never run concurrently on this object.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class APEEventReceiver : IAPEEventReceiver, IAPEService, IDisposable
    {
        /// <summary>
        /// May be null; every handler that forwards work checks it first.
        /// </summary>
        private readonly ISystem m_System;

        /// <summary>
        /// Chains to the system constructor with null, so an instance built this way only logs what
        /// it receives.
        /// </summary>
        public APEEventReceiver()
            : this(null)
        {
        }

        public APEEventReceiver(ISystem system)
        {
            m_System = system;
        }

        #region IAPEEventReceiver implementation

        void IAPEEventReceiver.PublishEvent(EventMessage eventMessage)
        {
            if (eventMessage == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "Received null event message");
                return;
            }

            // The message is concatenated into the log, so its string form appears in the log
            // entry.
            ACUtil.Log(false, LogLocation.EventManager, "Received event: " + eventMessage);
            if (m_System == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "No handler for event message!");
                return;
            }

            m_System.EventManager.HandleEventMessage(eventMessage);
        }

        void IAPEEventReceiver.VideoVerificationRequest(VideoVerificationRequest request)
        {
            if (request == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "Received null ViVRequest");
                return;
            }

            ACUtil.Log(false, LogLocation.EventManager, "Received ViVRequest: " + request);
            if (m_System == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "No handler for ViVRequest!");
                return;
            }

            // The command manager gets the request before the event manager does.
            m_System.CommandManager.HandleVideoVerificationRequest(request);
            m_System.EventManager.HandleVideoVerificationRequest(request);
        }

        void IAPEEventReceiver.VideoVerificationCanceled(int clientId)
        {
            // Only negative ids are rejected; zero counts as a valid client id.
            if (clientId < 0)
            {
                ACUtil.Log(false, LogLocation.EventManager, "Received invalid ViVCancel");
                return;
            }

            ACUtil.Log(false, LogLocation.EventManager, "Received ViVCancel: " + clientId);
            if (m_System == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "No handler for ViVCancel!");
                return;
            }

            m_System.CommandManager.HandleVideoVerificationCancel(clientId);
        }

        void IAPEEventReceiver.PersonChanged(PersonChange personChange)
        {
            // A PersonId of -1 is treated as invalid, in the same way as a null change.
            if (personChange == null || personChange.PersonId == -1)
            {
                ACUtil.Log(false, LogLocation.EventManager, "Received invalid person change");
                return;
            }

            ACUtil.Log(false, LogLocation.EventManager, "Received person changed: " + personChange.PersonId);
            if (m_System == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "No handler for person changed!");
                return;
            }

            m_System.EventManager.HandlePersonChanged(personChange);
        }

        void IAPEEventReceiver.MilestoneClientUnregistered()
        {
            ACUtil.Log(false, LogLocation.EventManager, "Received Milestone client deregistration");
            if (m_System == null)
            {
                ACUtil.Log(false, LogLocation.EventManager, "No handler for Milestone client deregistration");
                return;
            }

            // There is no payload; the connection manager alone decides how to react to the
            // deregistration.
            m_System.ConnectionManager.HandleMilestoneClientUnregistered();
        }

        #endregion IAPEEventReceiver implementation

        #region IAPEService implementation

        void IAPEService.Ping()
        {
            // Logs the local receive time only; it works even when no system was supplied.
            ACUtil.Log(false, LogLocation.EventManager, "Received ping at " + DateTime.Now);
        }

        /// <summary>
        /// Releases nothing; the system reference is neither disposed nor cleared here.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion IAPEService implementation
    }
}
