using Microsoft.EntityFrameworkCore.Migrations;

namespace NordaNor.Area
{
    public partial class AreaMigration : Migration
    {
        public AreaMigration()
        {

        }
    }
}
