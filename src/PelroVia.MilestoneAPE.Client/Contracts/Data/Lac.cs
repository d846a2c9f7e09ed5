/*
 * A LAC as IAPEConfigService.GetLacs returns it: its number and its name.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class Lac
    {
        [DataMember]
        public int LacNo { get; set; }

        [DataMember]
        public String Name { get; set; }
    }
}
