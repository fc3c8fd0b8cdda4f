/*
 * Entity Framework Core migration for SQL Server that adds two nullable Unicode text columns to
 * the ClinicalRule table, and removes them again on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace ValmeRex.Data.Migrations.SqlServer
{
    [DbContext(typeof(ValmeRex.Data.DbContext.ServerDbContext))]
    [Migration("20260812074411_AddClinicalRuleDiagnosisFields")]
    public partial class AddClinicalRuleDiagnosisFields : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both columns are nullable, so existing ClinicalRule rows receive NULL and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "SuggestedDiagnosis",
                table: "ClinicalRule",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "SuggestedIcdCode",
                table: "ClinicalRule",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops both columns and loses any diagnosis text or codes stored in
            // them.
            migrationBuilder.DropColumn(name: "SuggestedDiagnosis", table: "ClinicalRule");
            migrationBuilder.DropColumn(name: "SuggestedIcdCode", table: "ClinicalRule");
        }
    }
}
