/*
 * Goal model under remote app "goals", with no fields of its own.
 */
namespace Ixnovik.Databases.Models {
	public class Goal : AccountRelatedModel {
		protected override string RemoteAppName => "goals";
	}
}
