/*
 * Sets up chat conversations, participants and messages in the EF Core model: their keys, their
 * length limits, their indexes, and cascade deletes from a conversation to its participants and
 * messages. The length limits are public constants that other code can read.
 */
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.DbContext;

public static class TeamChatModel
{
    public const int MaxTitleLength = 100;
    public const int MaxDisplayNameLength = 200;
    public const int MaxBodyLength = 4000;

    internal static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<ChatConversation>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Property(e => e.Title).HasMaxLength(MaxTitleLength);
            // This limit of 80 is a literal and has no public constant like the other lengths.
            entity.Property(e => e.DirectKey).HasMaxLength(80);
            // This index is not unique, so the database still allows two conversations with the
            // same TenantId and DirectKey.
            entity.HasIndex(e => new { e.TenantId, e.DirectKey });
        });

        modelBuilder.Entity<ChatParticipant>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Property(e => e.DisplayName).HasMaxLength(MaxDisplayNameLength).IsRequired();
            entity.HasIndex(e => new { e.UserId, e.ConversationId });
            entity.HasIndex(e => e.ConversationId);
            // Deleting a conversation also deletes its participants.
            entity.HasOne(e => e.Conversation)
                .WithMany(c => c.Participants)
                .HasForeignKey(e => e.ConversationId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<ChatMessage>(entity =>
        {
            entity.HasKey(e => e.Id);
            entity.Property(e => e.Body).HasMaxLength(MaxBodyLength).IsRequired();
            // ConversationId is the leading column of this index, so it also serves lookups by
            // conversation alone.
            entity.HasIndex(e => new { e.ConversationId, e.SentAt });
            // Deleting a conversation also deletes its messages.
            entity.HasOne(e => e.Conversation)
                .WithMany(c => c.Messages)
                .HasForeignKey(e => e.ConversationId)
                .OnDelete(DeleteBehavior.Cascade);
        });
    }
}
