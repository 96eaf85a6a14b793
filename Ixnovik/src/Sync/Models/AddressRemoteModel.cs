/*
 * Maps addresses between the remote resource and the local Address table, with no custom
 * conversion or validation.
 */
using SQLite;
using Ixnovik.Serializers.Properties;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Newtonsoft.Json.Linq;

namespace Ixnovik.Sync.Models
{
	public class AddressRemoteModel : RemoteModel<Address>
	{
		public AddressRemoteModel(string remoteResourceName) : base(remoteResourceName)
	    {
	    }
    }
}
