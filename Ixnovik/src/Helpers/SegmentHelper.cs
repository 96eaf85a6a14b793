/*
 * Sends user, account, event and screen data to Segment through Analytics.Client. Each call uses a
 * user id built by prefixing SegmentBaseId to AppConfig's global user id, and accounts get a group
 * id made the same way from the global account id. Identify registers the user's traits and links
 * the user to the account group. TrackEvent, TrackScreen and TrackKeepAlive report activity under
 * that user id, and the public string constants are the names callers pass in.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases.Models;
using Segment;
using Segment.Exception;
using Segment.Model;
using Xamarin.Essentials;

namespace Ixnovik.Helpers
{
    public static class SegmentHelper
    {
        /// <summary>
        /// Prefix for every user id and group id; it is also sent as the user's "deployment name"
        /// trait.
        /// </summary>
        private const string SegmentBaseId = "FL-SALES-PROD";

        /// <summary>
        /// Event names for TrackEvent; KEEPALIVE is the one TrackKeepAlive uses.
        /// </summary>
        public const string KEEPALIVE = "KeepAlive";
        public const string LOGIN = "Login";
        public const string LOGOUT = "Logout";
        public const string INITIAL_SYNC_STARTED = "Iniciou o Sync Inicial";
        public const string INITIAL_SYNC_FINISHED = "Finalizou o Sync Inicial";
        public const string RELOAD_DATA_STARTED = "Iniciou Recarga de Dados";
        public const string RELOAD_DATA_FINISHED = "Finalizou Recarga de Dados";
        public const string APPOINTMENT_CREATED = "Compromisso Criado";
        public const string APPOINTMENT_STARTED = "Compromisso Iniciado";
        public const string APPOINTMENT_RESCHEDULED = "Compromisso Reagendado";
        public const string APPOINTMENT_CANCELED = "Compromisso Cancelado";
        public const string APPOINTMENT_FINISHED = "Compromisso Encerrado";
        public const string APPOINTMENT_REPORT_SENT = "Relatório Enviado";
        public const string PHONECALL_STARTED = "Telefonema Iniciado";
        public const string PHONECALL_FINISHED = "Telefonema Encerrado";
        public const string PHONECALL_REPORT_SENT = "Relatório de Telefonema Enviado";
        public const string SUGGESTION_ACCEPTED = "Aceitou Sugestão";
        public const string SUGGESTION_REFUSED = "Recusou Sugestão";
        public const string COMPANY_CREATED = "Empresa Criada";
        public const string COMPANY_EDITED = "Empresa Editada";
        public const string USER_BREAK_STARTED = "Pausa Iniciada";
        public const string USER_BREAK_INTERRUPTED = "Pausa Interrompida";
        public const string DIAGNOSTICS_STARTED = "Envio de Diagnóstico Iniciado";
        public const string DIAGNOSTICS_FINISHED = "Envio de Diagnóstico Finalizado";
        public const string GEOFENCE_REGISTERED = "Geocerca registrada";
        public const string GEOFENCE_ENTERED = "Geocerca -> Entrou";
        public const string GEOFENCE_EXITED = "Geocerca -> Saiu";
        /// <summary>
        /// Several constants share the same text, for example MAP and MAP_VIEW, so a receiver
        /// cannot tell them apart by value.
        /// </summary>
        public const string AGENDA = "Agenda";
        public const string ACTIVITIES = "Atividades";
        public const string COMPANIES = "Empresas";
        public const string MAP = "Mapa";
        public const string PROGRESS = "Meu Progresso";
        public const string SETTINGS = "Configurações";
        public const string SYNC = "Sync";
        public const string AGENDA_APPOINTMENTS = "Compromissos";
        public const string AGENDA_SUGGESTIONS = "Sugestões";
        public const string AGENDA_BRIEFING = "Briefing";
        public const string AGENDA_CUSTOM_FORM = "Custom Form";
        public const string ACTIVITIES_GENERAL = "Geral";
        public const string ACTIVITIES_PERSONAL = "Pessoais";
        public const string ACTIVITIES_COMPANY = "Empresa";
        public const string COMPANIES_LIST = "Listagem";
        public const string COMPANIES_DETAILS = "Detalhes";
        public const string COMPANIES_CONTACTS = "Contatos";
        public const string MAP_VIEW = "Mapa";
        public const string MAP_FILTER = "Filtro";
        public const string PROGRESS_MY = "Meu Progresso";
        public const string SETTINGS_VIEW = "Configurações";
        public const string SYNC_VIEW = "Sync";

        /// <summary>
        /// Global user id 42 gives "FL-SALES-PROD:42". If reading the id throws, the error is
        /// tracked and an empty string is returned, so the later calls are made with an empty user
        /// id.
        /// </summary>
        internal static string GetSegmentId()
        {
            try
            {
                var userId = AppConfig.GlobalUserId;
                return $"{SegmentBaseId}:{userId}";
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Works the same way for the account: global account id 7 gives "FL-SALES-PROD:7", or an
        /// empty string after a tracked failure.
        /// </summary>
        internal static string GetGroupId()
        {
            try
            {
                var accountId = AppConfig.GlobalAccountId;
                return $"{SegmentBaseId}:{accountId}";
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts user identification and then account grouping. Neither method contains an await,
        /// so each runs to completion before the next starts.
        /// </summary>
        public static async Task Identify()
        {
            IdentifyUser();
            IdentifyAccount();
        }

        /// <summary>
        /// Does nothing when AppConfig.User is null. Otherwise it sends email, name, manager flag,
        /// device platform and OS version, app version and build, and the deployment name as
        /// traits.
        /// </summary>
        internal static async Task IdentifyUser()
        {
            var user = AppConfig.User;
            if (user == null)
            {
                return;
            }

            var userId = GetSegmentId();

            var properties = new Traits();
            properties.Add("email", user.Email);
            properties.Add("name", user.FullName);
            properties.Add("manager", user.IsManager);
            properties.Add("device", DeviceInfo.Platform.ToString());
            properties.Add("device OS Version", DeviceInfo.VersionString);
            properties.Add("app version", AppInfo.VersionString);
            properties.Add("app build", AppInfo.BuildString);
            properties.Add("deployment name", SegmentBaseId);

            Analytics.Client.Identify(userId, properties);
        }

        /// <summary>
        /// Does nothing without a current account. Otherwise it groups the user id under the
        /// account's group id, with the account name as the only trait.
        /// </summary>
        internal static async Task IdentifyAccount()
        {
            var account = AppConfig.CurrentAccount;
            if (account == null)
            {
                return;
            }

            var userId = GetSegmentId();
            var groupId = GetGroupId();

            var properties = new Traits();
            properties.Add("name", account.AccountName);

            Analytics.Client.Group(userId, groupId, properties);
        }

        /// <summary>
        /// Client errors are tracked as an APIException that carries only the original message and
        /// are not rethrown, so a failed track never reaches the caller. props may be null.
        /// </summary>
        public static async Task TrackEvent(string eventName, Properties props = null)
        {
            try
            {
                var userId = GetSegmentId();
                Analytics.Client.Track(userId, eventName, props);
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(new APIException("Unexpected Error", ex.Message));
            }
        }

        /// <summary>
        /// Passes name and category through unchanged and handles errors the same way as
        /// TrackEvent.
        /// </summary>
        public static async Task TrackScreen(string name, string category, Properties props = null)
        {
            try
            {
                var userId = GetSegmentId();
                Analytics.Client.Screen(userId, name, category, props);
            }
            catch (Exception ex)
            {
                ExceptionTracker.Track(new APIException("Unexpected Error", ex.Message));
            }
        }

        /// <summary>
        /// Combines the battery level, GPS flag and location flag from keepAlive with live details:
        /// device id, local clock time, time zone display name, manufacturer, model and idiom. The
        /// current local time is sent, not the timing stored in keepAlive.
        /// </summary>
        public static async Task TrackKeepAlive(KeepAliveInfo keepAlive)
        {
            var props = new Properties();
            props.Add("Bateria", keepAlive.BatteryLevel);
            props.Add("Dispositivo", AppConfig.DeviceId);
            props.Add("GPS", keepAlive.LocationEnabled);
            props.Add("Localizacao", keepAlive.HasLocation);
            props.Add("Hora Local", DateTime.Now);
            props.Add("Fuso", TimeZoneInfo.Local.DisplayName);
            props.Add("Marca", DeviceInfo.Manufacturer);
            props.Add("Modelo", DeviceInfo.Model);
            props.Add("Tipo", DeviceInfo.Idiom.ToString());

            // Sent under the KEEPALIVE event name, so TrackEvent's error handling applies.
            TrackEvent(KEEPALIVE, props);
        }
    }
}
