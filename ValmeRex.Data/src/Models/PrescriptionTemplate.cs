/*
 * A named, reusable prescription owned by an optional user, made of items that each point at a
 * medication and an optional usage record, with a duration, notes and a sort position.
 */
using System;
using System.Collections.Generic;

namespace ValmeRex.Data.Models
{
    public class PrescriptionTemplate : BaseEntity
    {
        public Guid? UserId { get; set; }
        public string Name { get; set; } = string.Empty;

        public virtual ICollection<PrescriptionTemplateItem> Items { get; set; } = new List<PrescriptionTemplateItem>();
    }

    public class PrescriptionTemplateItem : BaseEntity
    {
        public Guid PrescriptionTemplateId { get; set; }
        public Guid MedicationId { get; set; }
        public Guid? MedicationUsageId { get; set; }
        public int Duration { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Orders items within one template; nothing here keeps the values unique or gapless.
        /// </summary>
        public int SortOrder { get; set; }

        public virtual PrescriptionTemplate PrescriptionTemplate { get; set; }
        public virtual Medication Medication { get; set; }
        public virtual MedicationUsage MedicationUsage { get; set; }
    }
}
