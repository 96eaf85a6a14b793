/*
 * Model contracts: one with an integer Id, one pairing a local Id with an optional GlobalId.
 */
namespace Ixnovik.Databases.Models
{
    public interface IDbModel
    {
        int Id { get; set; }
    }

    public interface IDualPrimaryKey
    {
        int Id { get; set; }
        int? GlobalId { get; set; }
        bool HasValidGlobalId { get; }
    }
}
