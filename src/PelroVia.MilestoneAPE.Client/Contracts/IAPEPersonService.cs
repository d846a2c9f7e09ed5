/*
 * WCF contract for person lookups. The search by last name takes a limit, and it and the lookup by
 * id each report success as a bool with the result in an out parameter. The picture is returned as
 * a System.Drawing Bitmap for a requested Size.
 */
using System.Collections.Generic;
using System.Drawing;
using System.ServiceModel;
using PelroVia.MilestoneAPE.Client.Contracts.Data;

namespace PelroVia.MilestoneAPE.Client.Contracts
{
    [ServiceContract]
    public interface IAPEPersonService
    {
        [OperationContract]
        bool GetPersonsOfLastName(string lastName, int limit, out IList<APEPerson> persons);

        [OperationContract]
        bool GetPersonOfId(int personId, out APEPerson person);

        [OperationContract]
        Bitmap GetPersonPictureOfId(int personId, Size size);
    }
}
