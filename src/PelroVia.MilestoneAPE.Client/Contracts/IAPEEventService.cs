/*
 * WCF contract by which a client registers its own address and port, starts event notification,
 * renews its subscription and unregisters. Only RegisterMilestoneClient reports success, as a
 * bool.
 */
using System.ServiceModel;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    [ServiceContract]
    public interface IAPEEventService
    {
        [OperationContract]
        bool RegisterMilestoneClient(string address, int port);

        [OperationContract]
        void StartEventNotification(string address);

        [OperationContract]
        void RenewSubscription(string address, int port);

        [OperationContract]
        void UnregisterMilestoneClient(string address);
    }
}
