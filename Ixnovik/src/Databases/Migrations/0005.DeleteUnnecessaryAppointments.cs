/*
 * Migration registered as version 5; `Run` fills a local list with six dotted table names and
 * issues no database statement with them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixnovik.Databases.Migrations
{
    public class Mg0005DeleteUnnecessaryAppointments : IDbMigration
    {
        public int Version => 5;
        public async Task Run(IxnovikDatabase conn)
        {
            List<string> tables = new List<string>();
            tables.Add("calendr.appointment");
            tables.Add("calendr.visit");
            tables.Add("calendr.scheduling");
            tables.Add("calendr.appointmentformdata");
            tables.Add("customforms.customformdata");
            tables.Add("customforms.customformdatamedia");
        }
    }
}
