/*
 * Holds a database model together with a flag saying whether it was created.
 */
namespace Ixnovik.Databases.Models.Messages
{
    public class Model
    {
        public IDbModel Item { get; private set; }
        public bool Created { get; private set; }

        public Model(IDbModel model, bool created)
        {
            Item = model;
            Created = created;
        }
    }
}
