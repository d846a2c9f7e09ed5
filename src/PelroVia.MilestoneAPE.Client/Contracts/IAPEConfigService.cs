/*
 * WCF contract for reading site configuration. Each operation returns a bool and fills its list
 * through an out parameter, so one call brings back both. MilestoneServiceClient reaches it at the
 * APEConfigService endpoint.
 */
using System.Collections.Generic;
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    [ServiceContract]
    public interface IAPEConfigService
    {
        [OperationContract]
        bool GetLacs(out List<Lac> lacs);

        [OperationContract]
        bool GetEntrances(out List<Entrance> entrances);

        [OperationContract]
        bool GetDoors(out List<Door> doors);

        [OperationContract]
        bool GetReaders(out List<Reader> readers);

        [OperationContract]
        bool GetEventDefinitions(out List<EventDefinition> eventDefinitions);
    }
}
