/*
 * One event number's definition as IAPEConfigService.GetEventDefinitions returns it: a name, a
 * numeric category and an IsAlarm flag.
 */
using System;
using System.Runtime.Serialization;

namespace PelroVia.MilestoneAPE.Client.Contracts.Data
{
    [DataContract]
    public class EventDefinition
    {
        [DataMember]
        public int EventNo { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public int Category { get; set; }

        [DataMember]
        public Boolean IsAlarm { get; set; }
    }
}
