/*
 * Represents one clock punch serialized with Newtonsoft.Json. The time is written as "PunchTime",
 * and in JSON the PunchType enum is replaced by a one-letter "Type" string.
 */
namespace fenrator.Models
{
    using System;
    using Newtonsoft.Json;

    public class Punch
    {
        [JsonProperty("PunchTime")]
        public DateTime? TimeUtc { get; set; }

        [JsonIgnore]
        public PunchType Type { get; set; }

        /// <summary>
        /// Writing maps In to "I", Out to "O" and anything else to "U". Reading upper-cases the
        /// value first, so "i" gives In, while "U" or any other letter gives None; this way None
        /// round-trips through "U".
        /// </summary>
        [JsonProperty("Type")]
        public string TypeString
        {
            get
            {
                switch (Type)
                {
                    case PunchType.In:
                        return "I";
                    case PunchType.Out:
                        return "O";
                    default:
                        return "U";
                }
            }
            set
            {
                switch (value.ToUpper())
                {
                    case "I":
                        Type = PunchType.In;
                        break;
                    case "O":
                        Type = PunchType.Out;
                        break;
                    default:
                        Type = PunchType.None;
                        break;
                }
            }
        }
    }
}
