/*
 * Compiles a SqlKata query to SQLite SQL and runs it on IxnovikDatabase with its bindings as
 * parameters, returning Execute's integer result.
 */
using System.Threading.Tasks;
using SqlKata;
using SqlKata.Compilers;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;

namespace Ixnovik.Extensions {
    static class SqlExtensions {

        public static async Task<int> CompileAndExecute(this Query query, IxnovikDatabase conn) {
            var compiler = new SqliteCompiler();

            SqlResult sql = compiler.Compile(query);
            return await conn.Execute(sql.RawSql, sql.Bindings.ToArray());
        }
    }
}
