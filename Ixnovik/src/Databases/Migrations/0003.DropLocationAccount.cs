/*
 * Version 3 migration that rebuilds the Location table from the current model. It reads every row,
 * copies selected fields into new objects, drops and recreates the table, and reinserts the copies
 * with their original `Id`. It then rewrites the stored JSON state of queued outgoing Location
 * entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Newtonsoft.Json;

namespace Ixnovik.Databases.Migrations
{
    public class Mg0003DropLocationAccount : IDbMigration
    {

        public int Version => 3;

        public async Task Run(IxnovikDatabase conn)
        {
            var locations = await Location.All() as List<Location>;
            List<Location> newLocationList = new List<Location>();

            foreach (var l in locations)
            {
                // Only the properties listed here survive the rebuild; values in any other column
                // are lost when the table is dropped.
                var newLocation = new Location
                {
                    GlobalId = l.GlobalId,
                    Id = l.Id,
                    ModificationTimestamp = l.ModificationTimestamp,
                    WasDeleted = l.WasDeleted,
                    GlobalAddressId = l.GlobalAddressId,
                    AddressId = l.AddressId,
                    Point = l.Point,
                    Accuracy = l.Accuracy
                };

                newLocationList.Add(newLocation);
            }

            // The drop is guarded so that a database without the table still reaches the create
            // step.
            if (await conn.Exists("Location"))
            {
                await conn.DropTable<Location>();
            }

            await conn.CreateTable<Location>();
            await conn.InsertAll(newLocationList);

            var queue = await OutgoingQueue.All() as List<OutgoingQueue>;
            // Runs after the reinsert, so each Location entry's `ObjectState` is replaced with the
            // JSON serialization of `instance`, matched by the queue row's `Id`.
            foreach (OutgoingQueue entity in queue)
            {
                if (entity.ObjectClassName == typeof(Location).Name)
                {
                    var instance = await Db.Get<Location>(entity.ObjectId);
                    string state = JsonConvert.SerializeObject(instance);
                    await conn.Execute(@"
                        UPDATE OutgoingQueue
                        SET ObjectState = ?
                        WHERE Id = ?
                    ", state, entity.Id);
                }
            }
        }
    }
}
