/*
 * Contract for finding the folder holding SQL Server's error logs.
 */
namespace ConfigurationManagerModel.Interfaces
{
    public interface ISqlServerErrorLogManager
    {
        string GetSqlSeverLogPath();
    }
}
