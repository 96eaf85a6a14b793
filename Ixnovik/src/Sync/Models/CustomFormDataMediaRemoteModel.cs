/*
 * Syncs custom form media with no filtering. ValidatePayload returns true for every payload, so
 * all incoming records pass the check.
 */
namespace Ixnovik.Sync.Models {

    using System.Threading.Tasks;
    using Databases.Models;
    using Newtonsoft.Json.Linq;

    public class CustomFormDataMediaRemoteModel : RemoteModel<Databases.Models.CustomFormDataMedia> {

        public CustomFormDataMediaRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override async Task<bool> ValidatePayload (JObject item) {
            return true;
        }
    }
}
