// Stand-in for ReportingCloud.Engine.EngineConfig: the program's open database connection, on which the
// report's queries run instead of the connection string written in the RDL.
using System.Data;

namespace ReportingCloud.Engine
{
    public static class EngineConfig
    {
        public static IDbConnection ExternalDBConnection { get; set; }
    }
}
