/*
 * WCF contract of the command service: it sends one APEMilestoneCommand to a device id or answers
 * a video verification request, and each operation returns an APECommandResult.
 */
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    [ServiceContract]
    public interface IAPECommandService
    {
        [OperationContract]
        APECommandResult SendCommand(APEMilestoneCommand command, string deviceId);

        [OperationContract]
        APECommandResult AnswerVideoVerificationRequest(int clientId, bool grant);
    }
}
