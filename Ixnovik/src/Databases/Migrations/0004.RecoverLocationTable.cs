/*
 * Version 4 migration that creates the Location table only when it is absent; an existing table
 * and its rows are left untouched.
 */
using Ixnovik.Databases.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace Ixnovik.Databases.Migrations
{
    public class Mg0004RecoverLocationTable : IDbMigration
    {
        public int Version => 4;
        public async Task Run(IxnovikDatabase conn)
        {
            if (!await conn.Exists("Location"))
            {
                await conn.CreateTable<Location>();
            }
        }
    }
}
