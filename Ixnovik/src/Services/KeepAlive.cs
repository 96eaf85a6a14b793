/*
 * Builds a device-status snapshot, asks the base class for one position, then sends the snapshot
 * once through whichever callback the outcome reaches: refused or disabled location, no position,
 * or a position. With a position it also runs the geofence region checks and the in-office event
 * checks. The snapshot lives in the shared info field, so CreateInfo must run before GetLocation.
 * An exception thrown elsewhere in GetLocation goes up to RunOnce and nothing is sent.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Databases;
using Ixnovik.Databases.Models;
using Ixnovik.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ixnovik.Services
{
    /// <summary>
    /// Sends the device status (battery, memory, queues and, when it can be had, the position) to
    /// the server as a KeepAliveInfo.
    /// </summary>
    public class KeepAlive : Location
    {
        /// <summary>
        /// Created on first use and shared afterwards, so every run reuses this one instance and
        /// its info field.
        /// </summary>
        private static KeepAlive instance;
        public static KeepAlive Instance => instance ?? (instance = new KeepAlive());

        /// <summary>
        /// Snapshot of the current run. DoWork sets it before any location callback reads it, and
        /// each run replaces it.
        /// </summary>
        private KeepAliveInfo info;

        protected override async Task<bool> DoWork()
        {
            // This must come before GetLocation, because HandleUnauthorized, OnTimeout and
            // ProcessLocation all fill in and send this object.
            info = await CreateInfo();
            await GetLocation();
            // True asks to be run again. It is returned whatever the location outcome was.
            return true;
        }

        protected override async Task HandleUnauthorized()
        {
            // A refused permission or disabled location overrides the device-tools reading, so the
            // snapshot reports location as off and carries no coordinates.
            info.LocationEnabled = false;
            await Send(info);
        }

        /// <summary>
        /// Sent without coordinates. LocationEnabled keeps the value CreateInfo read.
        /// </summary>
        protected override Task OnTimeout() => Send(info);

        protected override async Task ProcessLocation(Xamarin.Essentials.Location position)
        {
            info.Latitude = position.Latitude;
            info.Longitude = position.Longitude;
            info.Accuracy = position.Accuracy;
            info.Speed = position.Speed;
            // The status goes out before the region and office checks, so a failing Send skips
            // both.
            await Send(info);
            await Geofence.Instance.CheckRegions(position);
            await CheckOffice(position);
        }

        /// <summary>
        /// The user-in-office events: one starts when the position comes within EnterOfficeDistance of an account
        /// address (one of no company), and the open one ends once the position is farther than QuitOfficeDistance
        /// from its address.
        /// </summary>
        private static async Task CheckOffice(Xamarin.Essentials.Location position)
        {
            UserInOfficeEvent open = null;
            // An InvalidOperationException from GetLastEvent leaves open null, the same as having
            // no last event, so an event may start below.
            try { open = await UserInOfficeEvent.GetLastEvent(); } catch (InvalidOperationException) { }
            foreach (Address address in await Address.GetAccountAddresses())
            {
                // The address is reloaded with its children to fill MainLocation. Addresses
                // without coordinates are skipped.
                var point = (await Db.GetWithChildren<Address>(address.Id)).MainLocation;
                if (point?.HasCoordinates != true) continue;
                // Kilometres times 1000 gives metres. For example, 0.25 km becomes 250, which is
                // compared with the RemoteConfig distances.
                double meters = position.CalculateDistance(new Xamarin.Essentials.Location(point.Latitude.Value, point.Longitude.Value), DistanceUnits.Kilometers) * 1000;
                // The first address within EnterOfficeDistance starts an event and ends the loop,
                // so later addresses are not looked at. For example, with a limit of 100 and a
                // distance of 80 m, an event starts.
                if (open == null && meters <= RemoteConfig.EnterOfficeDistance)
                {
                    // A missing accuracy is stored as 0.
                    var here = new Databases.Models.Location { Latitude = position.Latitude, Longitude = position.Longitude, Accuracy = position.Accuracy ?? 0 };
                    await UserInOfficeEvent.CreateEvent(AppConfig.User, here, address);
                    return;
                }
                // Only the event of this address can end here. The loop goes on and open stays
                // set, so no new event starts in this run.
                if (open?.AddressId == address.Id && meters > RemoteConfig.QuitOfficeDistance)
                {
                    UserInOfficeEvent.EndEvent(open);
                }
            }
        }

        private static async Task<KeepAliveInfo> CreateInfo()
        {
            // With no platform implementation registered this is null, and the defaults below
            // apply: 0 memory, memory not low, location on.
            var tools = DependencyService.Get<ISystemTools>();
            // The oldest item of each queue supplies the first-item id and date. An empty queue
            // leaves those fields null.
            var firstOutgoing = await OutgoingQueue.Next();
            var firstIncoming = await IncomingQueue.Next();
            // The charge level is truncated to a percentage. For example, 0.579 becomes 57.
            return new KeepAliveInfo
            {
                User = AppConfig.User,
                GlobalUserId = AppConfig.GlobalUserId,
                BatteryLevel = (int)(Battery.ChargeLevel * 100),
                AvailableMemory = tools?.AvailableMemory ?? 0,
                TotalMemory = tools?.TotalMemory ?? 0,
                LowMemoryThreshold = tools?.LowMemoryThreshold ?? 0,
                IsMemoryLow = tools?.IsMemoryLow ?? false,
                LocationEnabled = tools?.IsLocationEnabled ?? true,
                OutgoingQueueCount = OutgoingQueue.Count,
                FirstOutgoingQueueTransactionUuid = firstOutgoing?.TransactionUuid,
                FirstOutgoingQueueCreationDate = firstOutgoing?.CreatedAt,
                IncomingQueueCount = await IncomingQueue.Count(),
                FirstIncomingQueueId = firstIncoming?.Id,
                FirstIncomingQueueCreationDate = firstIncoming?.CreatedAt,
            };
        }

        private static async Task Send(KeepAliveInfo keepAlive)
        {
            // The snapshot is stored before tracking, so a failing Save also skips TrackKeepAlive.
            await keepAlive.Save();
            await SegmentHelper.TrackKeepAlive(keepAlive);
        }
    }
}
