/*
 * Stores data in the local database for the business layer. It sets the database file name, clears
 * the database, loads a file's records as events for a device, and saves daily and
 * ten-minute-aligned summaries. Each method makes its own DatabaseCommunication or
 * Z1DatabaseFacade and returns a response carrying a status. SynchFile removes stored event
 * records before adding the file's records. Both summary methods copy each request summary into an
 * EventSummary tagged with the given device id and pass the whole list to one database call.
 */
using Gardavan.Business.DataContracts;
using Gardavan.Data;

namespace Gardavan.Business
{
    public class DatabaseEngine
    {
        /// <summary>
        /// Assigns a static member of DatabaseCommunication, so the name applies process-wide
        /// rather than to one engine instance, and no DatabaseEngine instance is needed to set it.
        /// </summary>
        public static void SetDatabaseFileName(string DatabaseFileName)
        {
            DatabaseCommunication.DatabaseFileName = DatabaseFileName;
        }

        public Response ClearDatabase(Request request)
        {
            var response = new Response();

            var db = new DatabaseCommunication();
            // A true result maps to Success and false to SystemError; no status message is set in
            // either case.
            if (db.ClearDatabase())
            {
                response.Status = StatusType.Success;
            }
            else
            {
                response.Status = StatusType.SystemError;
            }

            return response;
        }

        public SyncResponse SynchFile(FileSyncRequest request)
        {
            var response = new SyncResponse();

            var db = new DatabaseCommunication();
            var z1DB = new Z1Database();
            // Parses the request's file into z1DB, whose Entries list the check below inspects.
            z1DB.ReadfromFile(request.File);

            // A file that yields no entries returns SystemError before any stored record is
            // touched.
            if (z1DB == null || z1DB.Entries == null || z1DB.Entries.Count == 0)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = "File not readable.";
                return response;
            }

            var z1Db = new Z1DatabaseFacade();
            // Stored event records are removed before the file's records are added under the
            // device.
            z1Db.RemoveEventsRecords();

            // The events are stored under the request's device, so its charts and summaries read them.
            response.Events = z1Db.AddRecords(z1DB, request.DeviceId);

            response.Status = StatusType.Success;

            return response;
        }

        public Response SaveDailySummaries(SaveSummariesRequest request, int deviceId)
        {
            var response = new Response();
            var db = new DatabaseCommunication();
            // Builds one EventSummary per request summary, with TreatmentTime copied into both
            // TotalTreatmentTime and TreatmentTime.
            var eventSummaries = new System.Collections.Generic.List<Data.DataObjects.EventSummary>();
            foreach(var summary in request.Summaries)
            {
                eventSummaries.Add(new Data.DataObjects.EventSummary()
                {
                    DeviceId = deviceId,
                    SummaryDate = summary.SummaryDate,
                    TotalTreatmentTime = summary.TreatmentTime,
                    TreatmentTime = summary.TreatmentTime,
                    LeakTime = summary.LeakTime,
                    ApneaCount = summary.ApneaCount,
                    HypopneaCount = summary.HypopneaCount,
                    LeakCount = summary.LeakCount,
                    PressureSum = summary.PressureSum,
                    PressureCount = summary.PressureCount,
                    StartTime = summary.StartTime,
                    EndTime = summary.EndTime
                });
            }
            // The whole list is saved in one call, and the response is returned without a status
            // being set.
            db.AddDailySummaries(eventSummaries);
            return response;
        }

        public Response SaveHalfHourlySummaries(SaveSummariesRequest request, int deviceId)
        {
            var response = new Response();
            var db = new DatabaseCommunication();
            var eventSummaries = new System.Collections.Generic.List<Data.DataObjects.EventSummary>();
            foreach (var summary in request.Summaries)
            {
                var eventSummary = new Data.DataObjects.EventSummary()
                {
                    DeviceId = deviceId,
                    SummaryDate = summary.SummaryDate,
                    TotalTreatmentTime = summary.TreatmentTime,
                    TreatmentTime = summary.TreatmentTime,
                    LeakTime = summary.LeakTime,
                    ApneaCount = summary.ApneaCount,
                    HypopneaCount = summary.HypopneaCount,
                    LeakCount = summary.LeakCount,
                    PressureSum = summary.PressureSum,
                    PressureCount = summary.PressureCount,
                    StartTime = summary.StartTime,
                    EndTime = summary.EndTime
                };

                // Steps the time back one minute at a time until its minute is a multiple of ten,
                // taking at most nine steps and keeping the seconds. For example, 23:47:30 becomes
                // 23:40:30, and 23:40 is left as it is.
                while (eventSummary.SummaryDate.Minute % 10 != 0)
                {
                    eventSummary.SummaryDate = eventSummary.SummaryDate.AddMinutes(-1);
                }
                
                eventSummaries.Add(eventSummary);
            }
            // The aligned list is saved in one call, and the response is returned without a status
            // being set.
            db.AddHalfHourlySummaries(eventSummaries);
            return response;
        }
    }
}
