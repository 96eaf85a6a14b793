/*
 * Signs a user in and registers the device, using one tokenless Client for both calls.
 * Authenticate makes sure a device id exists and posts the credentials as JSON. It turns 401 and
 * 500 into specific exceptions and any other failure into HttpRequestException, then stores the
 * returned user. RegisterDevice has to follow a successful Authenticate, because it reads User's
 * username and key. It sends the app and OS versions and keeps the numeric id the server returns.
 * Disposing releases the Client.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Xamarin.Essentials;

namespace Ixnovik.HTTP
{
    public class LoginClient : IDisposable
    {
        private Client client;
        public User User { get; private set; }

        public string DeviceId { get; private set; }

        public LoginClient()
        {
            client = new Client();
        }

        public async Task Authenticate(string user, string password, string apnDeviceToken = null)
        {
            // Generated only once: an id already in AppConfig is kept, so later logins present the
            // same device id.
            AppConfig.DeviceId = string.IsNullOrEmpty(AppConfig.DeviceId) ? System.Guid.NewGuid().ToString() : AppConfig.DeviceId;
            var jsonObject = new JObject
            {
                {"email", user},
                {"password", password},
                {"apn_device_token", apnDeviceToken},
                {"device_id", AppConfig.DeviceId},
                {"single_login", true}
            };

            // StringContent built with only an encoding gets a text/plain media type, even though
            // the body is JSON text.
            var encodedContent = new StringContent(jsonObject.ToString(), Encoding.UTF8);
            var response = await client.MakePostRequest("/mobile/login/", encodedContent);
            var responseMessage = await response.Content.ReadAsStringAsync();

            // The response body is passed into the exception so the server's message can reach the
            // caller.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new LoginUnauthorizedException(responseMessage);

            if (response.StatusCode == HttpStatusCode.InternalServerError)
                throw new HttpInternalServerError();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException();

            // The body is read a second time here; the earlier read is used only for the 401
            // message.
            var responseData = await response.Content.ReadAsStringAsync();
            var jsonData = JObject.Parse(responseData);

            // Maps the JSON properties onto User with Json.NET's default rules. Fields the
            // response lacks keep their default values.
            var authenticatedUser = jsonData.ToObject<User>();
            this.User = authenticatedUser;
        }

        public async Task RegisterDevice()
        {
            var jsonObject = new JObject
            {
                {"username", User.Username},
                {"key", User.Key},
                {"app_version", AppInfo.VersionString},
                {"app_build", AppInfo.BuildString},
                {"os", DeviceInfo.Platform.ToString()},
                {"os_version", DeviceInfo.VersionString},
                {"device_id", AppConfig.DeviceId}
            };

            var encodedContent = new StringContent(jsonObject.ToString(), Encoding.UTF8);
            var response = await client.MakePostRequest("/mobile/device/register/", encodedContent);
            var responseMessage = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new LoginUnauthorizedException(responseMessage);

            if (response.StatusCode == HttpStatusCode.InternalServerError)
                throw new HttpInternalServerError();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException();

            // The reply is expected to be a bare integer. A non-numeric reply leaves
            // DeviceObjectId unchanged and raises no error.
            var objectId = 0;
            var isParsed = int.TryParse(responseMessage, out objectId);
            if (isParsed) AppConfig.DeviceObjectId = objectId;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
