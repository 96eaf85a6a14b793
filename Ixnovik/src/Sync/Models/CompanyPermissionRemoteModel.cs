namespace Ixnovik.Sync.Models {
    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Newtonsoft.Json.Linq;
    using SQLite;

    /// <summary>
    /// Keeps only permissions that belong to the logged-in user.
    /// </summary>
    public class CompanyPermissionRemoteModel : RemoteModel<CompanyPermission> {

        public CompanyPermissionRemoteModel (string remoteSourceName) : base (remoteSourceName) {

        }

        public override async Task<bool> ValidatePayload (JObject item) {
            // Apenas recupera as empresas do usuario logado onde user_id = Id do usuario logado
            int userAccountId = AppConfig.GlobalUserId;
            // The user field must be an integer. A missing field makes the cast throw.
            int userIdFromArray = (int)item ["fields"] ["user"];

            return userAccountId == userIdFromArray;
        }
    }
}
