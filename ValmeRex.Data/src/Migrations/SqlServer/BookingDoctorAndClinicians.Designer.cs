#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using ValmeRex.Data.DbContext;

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ServerDbContext))]
    [Migration("20261022224433_BookingDoctorAndClinicians")]
    public partial class BookingDoctorAndClinicians : Migration
    {
    }
}
