/*
 * Declares the InvestigationCatalog migration with an explicit public parameterless constructor
 * that performs no work of its own.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using ValmeRex.Data.DbContext;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    public partial class InvestigationCatalog : Migration
    {
        /// <summary>
        /// The empty body leaves all construction to the Migration base class.
        /// </summary>
        public InvestigationCatalog()
        {
        }
    }
}
