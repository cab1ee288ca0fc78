/*
 * Holds a shift's assignment and work task IDs with optional start and end times.
 */
using System;

namespace fenrator.Models
{
    public class Shift
    {
        public int? AssignmentID { get; set; }

        public DateTime? TimeEnd { get; set; }

        public DateTime? TimeStart { get; set; }

        public int? WorkTaskID { get; set; }
    }
}
