/*
 * Gives this Entity Framework Core migration class an empty public parameterless constructor.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    public partial class AddTenantInvitationLinks : Migration
    {
        /// <summary>
        /// Sets no state of its own; only the base Migration constructor runs.
        /// </summary>
        public AddTenantInvitationLinks()
        {
        }
    }
}
