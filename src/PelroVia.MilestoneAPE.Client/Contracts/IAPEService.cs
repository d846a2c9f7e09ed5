/*
 * Base contract holding a single Ping operation; IAPEEventReceiver inherits it.
 */
using System.ServiceModel;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    [ServiceContract]
    public interface IAPEService
    {
        [OperationContract]
        void Ping();
    }
}
