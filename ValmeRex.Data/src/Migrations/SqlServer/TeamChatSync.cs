using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Data.Migrations.SqlServer;

partial class TeamChatSync
{
}
