namespace ValmeRex.Data.Migrations.SqlServer {
    using ValmeRex.Data;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20261004095357_AddClinicCurrency")]
    /// <inheritdoc />
    public partial class AddClinicCurrency : Migration {
        /// <summary>
        /// EF Core instantiates migrations by reflection, so this public parameterless constructor
        /// must stay.
        /// </summary>
        public AddClinicCurrency() {
        }
    }
}
