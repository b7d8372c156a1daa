/*
 * Design-time factories that Entity Framework tooling uses to create DBContextApp and DBContext
 * through their parameterless constructors, ignoring any arguments.
 */
using Microsoft.EntityFrameworkCore.Design;


namespace NordaNor.Utils
{
    public class DbContextFactoryForDesignApp : IDesignTimeDbContextFactory<DBContextApp>
    {
        public DBContextApp CreateDbContext(string[] args)
        {
            return new DBContextApp();
        }
    }

    public class DbContextFactoryForDesignArea : IDesignTimeDbContextFactory<DBContext>
    {
        public DBContext CreateDbContext(string[] args)
        {
            return new DBContext();
        }
    }
}
