/*
 * Configures the prescription template and its items for EF Core. Template names are required and
 * capped at MaxNameLength, and item notes are capped at MaxNotesLength.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Data.DbContext;

public static class PrescriptionTemplateModel
{
    public const int MaxNameLength = 100;
    public const int MaxNotesLength = 500;

    internal static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<PrescriptionTemplate>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Property(e => e.Name).HasMaxLength(MaxNameLength).IsRequired();
            // One composite index on tenant then user also serves lookups by tenant alone.
            entity.HasIndex(e => new { e.TenantId, e.UserId });
        });

        modelBuilder.Entity<PrescriptionTemplateItem>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Property(e => e.Notes).HasMaxLength(MaxNotesLength);
            // Deleting a template deletes its items, a medication still used by an item cannot be
            // deleted, and deleting a usage clears MedicationUsageId on its items.
            entity.HasOne(e => e.PrescriptionTemplate)
                .WithMany(t => t.Items)
                .HasForeignKey(e => e.PrescriptionTemplateId)
                .OnDelete(DeleteBehavior.Cascade);
            entity.HasOne(e => e.Medication)
                .WithMany()
                .HasForeignKey(e => e.MedicationId)
                .OnDelete(DeleteBehavior.Restrict);
            entity.HasOne(e => e.MedicationUsage)
                .WithMany()
                .HasForeignKey(e => e.MedicationUsageId)
                .OnDelete(DeleteBehavior.SetNull);
        });
    }
}
