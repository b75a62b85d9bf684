/*
 * Holds a chore's schedule and process list as a data contract whose Order values fix element
 * order 1 to 9. Active is required with EmitDefaultValue true, so it is always written, even when
 * false, and input without it fails to deserialize. The other members apart from Frequency are
 * optional and are left out when null or zero.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.Serialization;

namespace ESObjects
{
    [DataContract]
    public class TM1ChoreDefn : ESBase
    {
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public String Name { get; set; }
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 2)]
        public bool Active { get; set; }
        /// <summary>
        /// With EmitDefaultValue false, a zero Days, Hours, Minutes or Seconds is not written, and
        /// a missing one reads back as 0; a 90-minute interval is sent as Hours 1, Minutes 30 only.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public int Days { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 4)]
        public int Hours { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 5)]
        public int Minutes { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 6)]
        public int Seconds { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 7)]
        public List<ESChoreProcess> Processes { get; set; }
        /// <summary>
        /// IsRequired with EmitDefaultValue=true: a null Frequency is still written, and
        /// deserializing input without it fails.
        /// </summary>
        [DataMember(IsRequired = true, EmitDefaultValue = true, Order = 8)]
        public string Frequency { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 9)]
        public string StartTime { get; set; }
    }
}
