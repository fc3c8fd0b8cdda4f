using Microsoft.EntityFrameworkCore.Migrations;

namespace ValmeRex.Data.Migrations.SqlServer
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261028150058_SubscriptionBillingState")]
    public partial class SubscriptionBillingState : Migration
    {
    }
}
