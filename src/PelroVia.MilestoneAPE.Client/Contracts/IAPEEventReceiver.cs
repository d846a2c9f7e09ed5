/*
 * Callback contract whose operations are publishing events, video verification requests and
 * cancels, person changes and unregistering, plus the inherited Ping. None is marked one-way, so
 * although every operation returns void, each call still waits for the receiver to finish or
 * fault.
 */
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    /// <summary>
    /// Hosted by the Milestone plugin, called by APE.
    /// </summary>
    [ServiceContract]
    public interface IAPEEventReceiver : IAPEService
    {
        [OperationContract]
        void PublishEvent(EventMessage eventMessage);

        [OperationContract]
        void VideoVerificationRequest(VideoVerificationRequest request);

        [OperationContract]
        void VideoVerificationCanceled(int clientId);

        [OperationContract]
        void PersonChanged(PersonChange personChange);

        [OperationContract]
        void MilestoneClientUnregistered();
    }
}
