/*
 * Turns a device's stored events into treatment intervals, leak intervals and summaries at
 * 10-minute, daily, weekly and monthly scales, and exports or imports those summaries as text
 * rows. Raw events first go through a start/stop scan that pairs opening and closing record types
 * into intervals, which CalculateEventTreatmentTimeLeakTimeOnlyToDatabase stores.
 * GenerateSummaries later reads those stored intervals back and groups events into noon-to-noon
 * days and 10-minute slots. For each window, GetEventTreatmentTimeLeakTime clips the intervals to
 * the window and counts its events. The read paths build weekly results from daily ones and daily
 * results from slot ones, taking a 95th-percentile pressure at each level, while two static
 * settings shared by every instance control closing intervals after long gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Gardavan.Business.DataContracts;
using Gardavan.Data.DataObjects;
using Gardavan.Data;
using static Gardavan.Business.DataContracts.Enums;
using Gardavan.Common;

using static Gardavan.Common.Enums;
using System.Data;
using TimePeriod = Gardavan.Business.DataContracts.Enums.TimePeriod;
using RequestType = Gardavan.Business.DataContracts.Enums.RequestType;
using Event = Gardavan.Data.DataObjects.Event;
using EventSummary = Gardavan.Business.DataContracts.EventSummary;
using DataEventSummary = Gardavan.Data.DataObjects.EventSummary;

namespace Gardavan.Business
{
    /// <summary>
    /// The class has no instance fields and each method creates its own Z1DatabaseFacade, so
    /// instances are interchangeable and only the two static settings carry over between calls.
    /// </summary>
    public class EventEngine
    {
        /// <summary>
        /// Backing field for the gap rule; CalculateEventTreatmentTimeLeakTimeOnly reads this field
        /// directly rather than the property. Being static, a change applies to every EventEngine
        /// in the process, and the default of false lets an open interval run across any gap.
        /// </summary>
        private static bool stopTimeIfMaximumTreatmentTimeWithNoEventReachedLocal = false;
        /// <summary>
        /// Stops time if no event for [MaximumTreatmentTimeWithNoEvent] minutes is found
        /// </summary>
        public static bool stopTimeIfMaximumTreatmentTimeWithNoEventReached
        {
            get
            {
                return stopTimeIfMaximumTreatmentTimeWithNoEventReachedLocal;
            }
            set
            {
                stopTimeIfMaximumTreatmentTimeWithNoEventReachedLocal = value;
            }
        }

        /// <summary>
        /// Default of 75 minutes, which the TimeSpan normalizes to 1 h 15 min. It is compared
        /// against the time since the last tracked event, and only while the flag above is true.
        /// </summary>
        private static TimeSpan MaximumTreatmentTimeWithNoEventLocal = new TimeSpan(0, 75, 0);
        /// <summary>
        /// Used with stopTimeIfMaximumTreatmentTimeWithNoEventReached
        /// </summary>
        public static TimeSpan MaximumTreatmentTimeWithNoEvent
        {
            get
            {
                return MaximumTreatmentTimeWithNoEventLocal;
            }
            set
            {
                MaximumTreatmentTimeWithNoEventLocal = value;
            }
        }

        /// <summary>
        /// Returns the facade's oldest summary start time for the device in StartDateTime;
        /// GenerateSummaries reads only that field and treats null or DateTime.MinValue as meaning
        /// no summaries exist.
        /// </summary>
        public LastUploadStartTimeResponse GetOldestSummary(Request request, int deviceId)
        {
            LastUploadStartTimeResponse response = new LastUploadStartTimeResponse();
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            response.StartDateTime = database.GetOldestSummary(deviceId);

            return response;
        }

        /// <summary>
        /// Same as GetOldestSummary but for the newest start time, with Status set to Success;
        /// facade exceptions are not caught here and reach the caller.
        /// </summary>
        public LastUploadStartTimeResponse GetNewestSummary(Request request, int deviceId)
        {
            LastUploadStartTimeResponse response = new LastUploadStartTimeResponse();
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            response.StartDateTime = database.GetNewestSummary(deviceId);
            response.Status = StatusType.Success;

            return response;
        }

        /// <summary>
        /// Passes the facade's daily summary count through with Success; facade exceptions are not
        /// caught here.
        /// </summary>
        public DailySummaryCountResponse GetDailySummaryCount(Request request, int deviceId)
        {
            DailySummaryCountResponse response = new DailySummaryCountResponse();
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            response.DailySummaryCount = database.GetDailySummaryCount(deviceId);
            response.Status = StatusType.Success;

            return response;
        }

        public EventSummaryResponse GetEventSummary(EventSummaryRequest request)
        {
            EventSummaryResponse response = new EventSummaryResponse();
            // Only Hourly, Daily and Weekly are dispatched; any other TimePeriod returns the
            // freshly made response with EventSummary and Status at their defaults.
            switch (request.TimePeriod)
            {
                case TimePeriod.Hourly: response = GetHourlyData(request); break;
                case TimePeriod.Daily: response = GetDailyData(request); break;
                case TimePeriod.Weekly: response = GetWeeklyData(request); break;
            }
            return response;
        }

        /// <summary>
        /// Same dispatch as GetEventSummary without the Hourly case; Status is then set to Success
        /// whatever the called method reported.
        /// </summary>
        private EventSummaryResponse GenerateSomeData(EventSummaryRequest request)
        {
            EventSummaryResponse response = new EventSummaryResponse();
            switch (request.TimePeriod)
            {
                case TimePeriod.Daily: response = GetDailyData(request); break;
                case TimePeriod.Weekly: response = GetWeeklyData(request); break;
            }

            response.Status = StatusType.Success;
            return response;
        }

        /// <summary>
        /// Recomputes all treatment and leak intervals for a device from its whole event history
        /// and hands both lists to the facade, returning its result. Each computed EventStartStop
        /// is copied into an EventTreatmentStartStop or EventLeakStartStop tagged with the device
        /// id.
        /// </summary>
        public Boolean CalculateEventTreatmentTimeLeakTimeOnlyToDatabase(int deviceId)
        {
            List<EventTreatmentStartStop> eventTreatmentStartStops = new List<EventTreatmentStartStop>();
            List<EventLeakStartStop> eventLeakStartStops = new List<EventLeakStartStop>();
            Z1DatabaseFacade t = new Z1DatabaseFacade();

            EventTreatmentTimeLeakTimeOnlyResponse eventTreatmentTimeLeakTimeResponse = CalculateEventTreatmentTimeLeakTimeOnlyByDeviceId(deviceId);
            foreach (var eventStartStop in eventTreatmentTimeLeakTimeResponse.TreatmentStartStops)
            {
                // The nullable casts hold for these values because the scan only builds intervals
                // from non-null times.
                EventTreatmentStartStop eventTreatmentStartStop = new EventTreatmentStartStop(deviceId, (DateTime)eventStartStop.StartDate, (DateTime)eventStartStop.StopDate);
                eventTreatmentStartStops.Add(eventTreatmentStartStop);
            }

            foreach (var eventStartStop in eventTreatmentTimeLeakTimeResponse.LeakStartStops)
            {
                eventLeakStartStops.Add(new EventLeakStartStop(deviceId, (DateTime)eventStartStop.StartDate, (DateTime)eventStartStop.StopDate));
            }

            return t.AddTreatmentStartStopAndLeakStartStops(eventTreatmentStartStops, eventLeakStartStops, deviceId);
        }

        /// <summary>
        /// Calculates event treatment time and leak time using only event data. 
        /// </summary>
        private EventTreatmentTimeLeakTimeOnlyResponse CalculateEventTreatmentTimeLeakTimeOnlyByDeviceId(int deviceId)
        {
            Z1DatabaseFacade z1 = new Z1DatabaseFacade();
            // Reads every treatment event of the device, MinValue to MaxValue, ordered by time, so
            // the scan sees the full history in one pass.
            List<Event> events = z1.GetTreatmentEvents(DateTime.MinValue, DateTime.MaxValue, deviceId).OrderBy(ev => ev.EventDateTime).ToList();
            EventTreatmentTimeLeakTimeOnlyRequest request = new EventTreatmentTimeLeakTimeOnlyRequest();
            request.TreatmentEvents = events;
            return CalculateEventTreatmentTimeLeakTimeOnly(request);
        }

        /// <summary>
        /// Calculates event treatment time and leak time using only event data. 
        /// </summary>
        private EventTreatmentTimeLeakTimeOnlyResponse CalculateEventTreatmentTimeLeakTimeOnly(EventTreatmentTimeLeakTimeOnlyRequest request)
        {
            EventTreatmentTimeLeakTimeOnlyResponse result = new EventTreatmentTimeLeakTimeOnlyResponse();
            // firstStart is the first time any treatment interval opens; lastStop is the latest
            // close made by a pressure report or a 15-minute record, not closes made by the gap
            // rule or by the end of data.
            DateTime? firstStart = null;
            DateTime? lastStop = null;
            List<EventStartStop> treatmentStartStops = new List<EventStartStop>();
            List<EventStartStop> eventLeakStartStops = new List<EventStartStop>();
            List<Event> events = request.TreatmentEvents;
            Event prevEvent = null;

            // treatmentStart and leakStart are non-null while an interval is open. lastTime is the
            // time of the latest event of a tracked type (see the second switch) and serves as the
            // stop time when an interval is closed by anything other than its own closing record.
            DateTime? treatmentStart = null;
            DateTime? leakStart = null;
            DateTime? lastTime = null;
            try
            {
                if (events != null && events.Count > 0)
                {
                    // Sort uses Event's own comparison; the by-device caller has already ordered
                    // the list by EventDateTime.
                    events.Sort();

                    for (int i = 0; i < events.Count; i++)
                    {
                        prevEvent = events[i];
                        // Events with a null time are skipped entirely and never update lastTime.
                        if (prevEvent.EventDateTime != null)
                        {
                            // Gap rule, checked before the current event is applied: with the flag
                            // on and a treatment open, a gap longer than
                            // MaximumTreatmentTimeWithNoEvent closes the treatment at lastTime.
                            // Example with 75 minutes: lastTime 01:00, current event 02:20; 02:20
                            // minus 75 minutes is 01:05, later than 01:00, so the interval ends at
                            // 01:00 and the current event may open a new one. An open leak is
                            // closed only together with an open treatment.
                            if (stopTimeIfMaximumTreatmentTimeWithNoEventReachedLocal && lastTime != null && treatmentStart != null)
                            {
                                if ((prevEvent.EventDateTime.Value).Subtract(EventEngine.MaximumTreatmentTimeWithNoEvent) > lastTime.Value)
                                {
                                    treatmentStartStops.Add(new EventStartStop(treatmentStart.Value, lastTime.Value));
                                    treatmentStart = null;
                                    if (leakStart != null)
                                    {
                                        eventLeakStartStops.Add(new EventStartStop(leakStart.Value, lastTime.Value));
                                        leakStart = null;
                                    }
                                }
                            }

                            switch (prevEvent.EventType)
                            {
                                // A signal status record opens a treatment interval only if none
                                // is open, so while one is open repeats are ignored and the
                                // earliest keeps the start.
                                case DatabaseRecordType.Z1_24MstreamSignalStatusRecord:
                                    if (treatmentStart == null)
                                    {
                                        treatmentStart = prevEvent.EventDateTime;
                                        if (firstStart == null)
                                        {
                                            firstStart = treatmentStart;
                                        }
                                    }
                                    break;
                                // A pressure report record closes whichever intervals are open at
                                // its own time; with nothing open it changes nothing.
                                case DatabaseRecordType.Z1_24MstreamPressureReportRecord:
                                    if (treatmentStart != null)
                                    {
                                        treatmentStartStops.Add(new EventStartStop(treatmentStart.Value, prevEvent.EventDateTime.Value));
                                        lastStop = new DateTime(prevEvent.EventDateTime.Value.Ticks);
                                        treatmentStart = null;
                                    }
                                    if (leakStart != null)
                                    {
                                        eventLeakStartStops.Add(new EventStartStop(leakStart.Value, prevEvent.EventDateTime.Value));
                                        leakStart = null;
                                    }
                                    break;
                                // A leak record opens a leak interval at its own time; repeats
                                // while open keep the first start.
                                case DatabaseRecordType.Z1_24HoursDailyHistoryWithLeakRecord:
                                    if (leakStart == null)
                                    {
                                        leakStart = new DateTime(prevEvent.EventDateTime.Value.Ticks);
                                    }
                                    break;
                                // The second leak record type closes an open leak at its own time;
                                // the reset runs even when no leak was open.
                                case DatabaseRecordType.Z1_24HoursDailyHistoryWithLeakRecord_2:
                                    if (leakStart != null)
                                    {
                                        eventLeakStartStops.Add(new EventStartStop(leakStart.Value, prevEvent.EventDateTime.Value));
                                    }
                                    leakStart = null;
                                    break;
                                // A 15-minute treatment record closes open intervals at lastTime,
                                // the previous tracked event, not at its own time, because this
                                // type never advances lastTime. With no earlier tracked event
                                // nothing is closed.
                                case DatabaseRecordType.Z1_15MinTreatmentRecord:
                                    if (treatmentStart != null && lastTime != null)
                                    {
                                        treatmentStartStops.Add(new EventStartStop(treatmentStart.Value, lastTime.Value));
                                        lastStop = new DateTime(lastTime.Value.Ticks);
                                        treatmentStart = null;
                                    }
                                    if (leakStart != null && lastTime != null)
                                    {
                                        eventLeakStartStops.Add(new EventStartStop(leakStart.Value, lastTime.Value));
                                        leakStart = null;
                                    }
                                    break;
                            }

                            // Only these types advance lastTime, so other types, such as rotations
                            // or the 15-minute record, never become an interval end.
                            switch (prevEvent.EventType)
                            {
                                case DatabaseRecordType.Z1_24MstreamSignalStatusRecord:
                                case DatabaseRecordType.Z1_24MstreamPressureReportRecord:
                                case DatabaseRecordType.Z1_24HoursDailyHistoryWithLeakRecord:
                                case DatabaseRecordType.Z1_24HoursDailyHistoryWithLeakRecord_2:
                                case DatabaseRecordType.EPAPressure:
                                case DatabaseRecordType.A:
                                case DatabaseRecordType.H:
                                    if (prevEvent.EventDateTime != null)
                                    {
                                        lastTime = prevEvent.EventDateTime;
                                    }
                                    break;
                            }
                        }
                    }
                }
                // When the data ends with a treatment still open, it closes at the last tracked
                // event; a leak still open is closed here only if a treatment was open too.
                if (lastTime != null && treatmentStart != null)
                {
                    treatmentStartStops.Add(new EventStartStop(treatmentStart.Value, lastTime.Value));
                    treatmentStart = null;
                    if (leakStart != null)
                    {
                        eventLeakStartStops.Add(new EventStartStop(leakStart.Value, lastTime.Value));
                        leakStart = null;
                    }
                }

                result.LeakStartStops = eventLeakStartStops;
                result.TreatmentStartStops = treatmentStartStops;
                if (firstStart != null)
                {
                    // firstStart and lastStop are left unset in the result when no interval opened
                    // or none was closed by its own record.
                    result.FirstTreatmentStart = (DateTime)firstStart;
                }
                if (lastStop != null)
                {
                    result.LastTreatmentStop = (DateTime)lastStop;
                }
                result.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                // Any exception gives SystemError with its message; the lists are assigned only on
                // the success path, so they keep the response's defaults.
                result.Status = StatusType.SystemError;
                result.StatusMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Reads stored treatment intervals for the request's device and range from the facade,
        /// which decides how intervals are matched to the range. Errors become SystemError instead
        /// of propagating; GenerateSummaries turns them back into an exception.
        /// </summary>
        public EventTreatmentStartStopResponse GetEventTreatmentStartStop(EventTreatmentStartStopRequest request)
        {
            EventTreatmentStartStopResponse response = new EventTreatmentStartStopResponse();
            List<EventTreatmentStartStop> eventTreatmentStartStops = null;
            try
            {
                Z1DatabaseFacade database = new Z1DatabaseFacade();

                eventTreatmentStartStops = database.GetEventTreatmentStartStop(request.StartDate, request.EndDate, request.DeviceId);
                response.EventTreatmentStartStops = eventTreatmentStartStops;
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Leak counterpart of GetEventTreatmentStartStop, with the same error handling.
        /// </summary>
        public EventLeakStartStopResponse GetEventLeakStartStop(EventLeakStartStopRequest request)
        {
            EventLeakStartStopResponse response = new EventLeakStartStopResponse();
            List<EventLeakStartStop> eventLeakStartStops = null;
            try
            {
                Z1DatabaseFacade database = new Z1DatabaseFacade();

                eventLeakStartStops = database.GetEventLeakStartStop(request.StartDate, request.EndDate, request.DeviceId);
                response.EventLeakStartStops = eventLeakStartStops;
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Calculates event treatment time and leak time start and stop times using TreatmentStart and LeakStart start stops and overlaps.
        /// </summary>
        private EventTreatmentTimeLeakTimeResponse GetEventTreatmentTimeLeakTime(EventTreatmentTimeLeakTimeRequest request)
        {
            EventTreatmentTimeLeakTimeResponse response = new EventTreatmentTimeLeakTimeResponse();
            DateTime? firstStart = null;
            DateTime? lastStop = null;
            List<Event> events = request.TreatmentEvents;
            Event prevEvent = null;

            List<EventTreatmentStartStop> eventTreatmentStartStops = request.TreatmentStartStops;
            EventTreatmentStartStop eventTreatmentStartStop = null;

            List<EventLeakStartStop> eventLeakStartStops = request.LeakStartStops;
            EventLeakStartStop eventLeakStartStop = null;
            TimeSpan treatmentTime = new TimeSpan(0);
            TimeSpan leakTime = new TimeSpan(0);
            // These tallies count every event in request.TreatmentEvents whatever its time, so
            // callers pass only the window's events. A null list, as in the fill-in pass of
            // GenerateHalfHourlySummaries, leaves them all at 0.
            Int32 A = 0, H = 0;
            Int32 leaks = 0;
            Int32 rollToBack = 0;
            Int32 rollToSides = 0;
            Int32 pressureCount = 0;
            DateTime rangeStart = request.StartDate;
            DateTime rangeEnd = request.EndDate;
            // threshold collects pressure readings divided by 10 for the percentile pick below.
            List<double> threshold = new List<double>();

            try
            {
                if (events != null && events.Count > 0)
                {
                    for (int i = 0; i < events.Count; i++)
                    {
                        prevEvent = events[i];

                        if (prevEvent.EventDateTime != null)
                        {
                            #region Calculate Apneas, Hypopneas and pressures
                            switch (prevEvent.EventType)
                            {
                                // An A record adds its Value when present, else 1, so one record
                                // can add more than 1 to the total.
                                case DatabaseRecordType.A:
                                    if (prevEvent.Value != null)
                                    {
                                        A += (prevEvent.Value).Value;
                                    }
                                    else
                                    {
                                        A += 1;
                                    }
                                    break;
                                case DatabaseRecordType.H:
                                    H += 1;
                                    break;
                                case DatabaseRecordType.RotateToBack:
                                    rollToBack += 1;
                                    break;
                                // Only RotateToRight is tallied for the sides; that single count
                                // is reported as both RollToRight and RollToLeft below.
                                case DatabaseRecordType.RotateToRight:
                                    rollToSides += 1;
                                    break;
                                // SignalStatus records are matched but add nothing to any count.
                                case DatabaseRecordType.SignalStatus:
                                    break;
                                case DatabaseRecordType.EPAPressure:
                                    // Only positive readings count; null or 0 values are left out
                                    // of both pressureCount and threshold.
                                    if (prevEvent.Value != null && prevEvent.Value > 0)
                                    {
                                        pressureCount++;
                                        threshold.Add(prevEvent.Value.Value / 10.0);
                                    }
                                    break;
                            }
                            #endregion
                        }
                    }
                }

                #region Calculate treatment and leak time
                // leakSet holds the stop time of every treatment interval in the request, inside
                // the window or not; a leak starting exactly at one of those times is not counted
                // below.
                HashSet<DateTime> leakSet = new HashSet<DateTime>();
                if (eventTreatmentStartStops != null && eventTreatmentStartStops.Count > 0)
                {
                    for (int j = 0; j < eventTreatmentStartStops.Count; j++)
                    {
                        eventTreatmentStartStop = eventTreatmentStartStops[j];

                        // The cast needs every interval to have a stop time; a null one throws and
                        // the whole response becomes SystemError.
                        leakSet.Add((DateTime)eventTreatmentStartStop.TreatmentStopDate);

                        // Interval starts before the window and reaches into it, so only the part
                        // from rangeStart counts. Example: window 12:00 to 12:10 and interval
                        // 11:55 to 12:04 adds 4 minutes, with firstStart 12:00 and lastStop 12:04;
                        // an interval 11:55 to 12:30 adds the full 10 minutes with lastStop 12:10.
                        if (eventTreatmentStartStop.TreatmentStartDate < rangeStart && eventTreatmentStartStop.TreatmentStopDate > rangeStart)
                        {
                            if (eventTreatmentStartStop.TreatmentStopDate > rangeEnd)
                            {
                                treatmentTime += rangeEnd.Subtract(rangeStart);
                                lastStop = rangeEnd;
                            }
                            else
                            {
                                treatmentTime += ((DateTime)eventTreatmentStartStop.TreatmentStopDate).Subtract(rangeStart);
                                lastStop = eventTreatmentStartStop.TreatmentStopDate;
                            }

                            if (firstStart == null)
                            {
                                firstStart = rangeStart;
                            }
                            // continue skips the second test, which cannot match because this
                            // start lies before rangeStart.
                            continue;
                        }
                        // Interval starts inside the window: time runs from its start to its stop
                        // or to rangeEnd, whichever comes first. An interval that ends exactly at
                        // rangeStart passes neither test and adds nothing.
                        if (eventTreatmentStartStop.TreatmentStartDate >= rangeStart && eventTreatmentStartStop.TreatmentStartDate < rangeEnd)
                        {
                            if (eventTreatmentStartStop.TreatmentStopDate > rangeEnd)
                            {
                                treatmentTime += rangeEnd.Subtract((DateTime)eventTreatmentStartStop.TreatmentStartDate);
                                lastStop = rangeEnd;
                            }
                            else
                            {
                                treatmentTime += ((DateTime)eventTreatmentStartStop.TreatmentStopDate).Subtract((DateTime)eventTreatmentStartStop.TreatmentStartDate);
                                // lastStop follows list order, so it ends as the stop of the last
                                // matching interval in the list, which need not be the latest one
                                // in time.
                                lastStop = eventTreatmentStartStop.TreatmentStopDate;
                            }

                            if (firstStart == null)
                            {
                                firstStart = (DateTime)eventTreatmentStartStop.TreatmentStartDate;
                            }
                        }
                    }
                }

                if (eventLeakStartStops != null && eventLeakStartStops.Count > 0)
                {
                    for (int j = 0; j < eventLeakStartStops.Count; j++)
                    {
                        eventLeakStartStop = eventLeakStartStops[j];

                        // Leaks shorter than one minute, or with a null start or stop, are
                        // ignored.
                        if (eventLeakStartStop.LeakStartDate != null && eventLeakStartStop.LeakStopDate != null && ((DateTime)eventLeakStartStop.LeakStopDate).Subtract((DateTime)eventLeakStartStop.LeakStartDate).TotalMinutes >= 1)
                        {

                            // A leak counts when its start lies in the window, and its full length
                            // is added even when it runs past rangeEnd; leak time is not clipped
                            // the way treatment time is.
                            if ((((DateTime)eventLeakStartStop.LeakStartDate) >= rangeStart && ((DateTime)eventLeakStartStop.LeakStartDate) < rangeEnd) && !(leakSet.Contains(((DateTime)eventLeakStartStop.LeakStartDate))))
                            {
                                leakTime += ((DateTime)eventLeakStartStop.LeakStopDate).Subtract((DateTime)eventLeakStartStop.LeakStartDate);
                                leaks++;
                            }
                        }
                    }
                }
                #endregion

                // Windows with under 0.01 minutes (0.6 seconds) of treatment return NoRecords, and
                // the Generate methods then drop that window.
                if (treatmentTime.TotalMinutes >= 0.01)
                {
                    response.DurationLeak = leakTime;
                    // Reported treatment excludes leak time. With 5 minutes of treatment and 7 of
                    // leak the difference would be negative, so the full 5 minutes is kept
                    // instead.
                    response.DurationTreatment = treatmentTime.Subtract(leakTime);
                    if (response.DurationTreatment.TotalMinutes < 0)
                    {
                        response.DurationTreatment = treatmentTime;
                    }
                    response.RollToBack = rollToBack;
                    response.RollToRight = rollToSides;
                    response.RollToLeft = rollToSides;
                    response.Apneas = A;
                    response.Hypopneas = H;
                    response.Leaks = leaks;

                    threshold.Sort();
                    // Percentile pick from the sorted pressures: index is pressureCount*95/100 in
                    // integer math, so 20 readings give index 19 and 10 give index 9, the last. A
                    // window with treatment but no stored pressure gives 0.
                    response.PressureSum = pressureCount > 0 ? threshold[((pressureCount) * 95) / 100] : 0;
                    // PressureSum now holds one percentile value, so a count of 1 makes
                    // PressureSum divided by PressureCount, as GetHourlyData computes it, equal
                    // that value.
                    response.PressureCount = 1;

                    if (firstStart != null)
                    {
                        response.FirstTreatmentStart = (DateTime)firstStart;
                    }
                    if (lastStop != null)
                    {
                        response.LastTreatmentStop = (DateTime)lastStop;
                    }
                    // The reported start and end are the window bounds, not the clipped treatment
                    // times.
                    response.StartDate = request.StartDate;
                    response.EndDate = request.EndDate;
                    response.Status = StatusType.Success;
                }
                else
                {
                    response.Status = StatusType.NoRecords;
                }
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds one day's detail view. The list read with GetTreatmentEventSummaries and the
        /// false flag fills Summaries, and the first entry from GetEventSummaries with the true
        /// flag, if there is one, seeds the totals.
        /// </summary>
        private EventSummaryResponse GetHourlyData(EventSummaryRequest request)
        {
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            EventSummaryResponse response = new EventSummaryResponse();
            List<DataEventSummary> hourly = database.GetTreatmentEventSummaries(request.StartDate, request.EndDate, false, request.DeviceId);
            List<DataEventSummary> daily = database.GetEventSummaries(request.StartDate, request.EndDate, true, request.DeviceId);

            List<double> thresHolds = new List<double>();

            // With no stored daily summary the totals start from an empty EventSummary; only the
            // title, the dates and the pressure fields are filled in below.
            if (daily.Count == 0)
            {
                response.EventSummary = new EventSummary();
            }
            else
            {
                response.EventSummary = new EventSummary(daily[0]);
            }

            // Title and date fields are set after the copy, so they replace what came from the
            // stored summary.
            response.EventSummary.Title = Gardavan.Business.Properties.Resources.hourly_data_title + " (" + request.StartDate.ToShortDateString() + ")";
            response.EventSummary.Summaries = new List<EventSummary>();
            response.EventSummary.SummaryDate = request.StartDate;
            response.EventSummary.StartTime = request.StartDate;
            response.EventSummary.EndTime = request.EndDate;

            try
            {
                foreach (DataEventSummary summary in hourly)
                {
                    // A summary with a null pressure field still goes into Summaries but gives no
                    // value to the percentile.
                    if ((summary.PressureSum != null && summary.PressureCount != null))
                    {
                        if ((response.EventSummary.PressureSum == null && response.EventSummary.PressureCount == null))
                        {
                            response.EventSummary.PressureSum = 0;
                            response.EventSummary.PressureCount = 0;
                        }
                        // The first hourly summary with pressure sets up the sums at 0, and its
                        // own value goes into thresHolds like every other one.
                        thresHolds.Add((double)summary.PressureSum / (double)summary.PressureCount);
                        // This running count is replaced by 1 after the loop.
                        response.EventSummary.PressureCount += (Int32)summary.PressureCount;
                    }
                    response.EventSummary.Summaries.Add(new EventSummary(summary));
                }
                thresHolds.Sort();
                // Percentile pick by rounding: 20 averages give Round(19) - 1 = 18; 10 give
                // Round(9.5) = 10 under round-half-to-even, so index 9; a single value gives index
                // 0. A negative index is raised to 0.
                int thresIndex = (int)Math.Round(((double)thresHolds.Count) * 0.95) - 1;
                response.EventSummary.PressureSum = thresHolds[(thresIndex >= 0 ? thresIndex : 0)];
                response.EventSummary.PressureCount = 1;
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds a multi-day view over a range. Each stored daily treatment summary becomes an
        /// entry whose Summaries are that day's slot summaries from GetHourlyData, and counts and
        /// times are summed across days.
        /// </summary>
        private EventSummaryResponse GetDailyData(EventSummaryRequest request)
        {
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            List<DataEventSummary> daily = database.GetTreatmentEventSummaries(request.StartDate, request.EndDate, true, request.DeviceId);
            List<double> thresHolds = new List<double>();
            EventSummaryResponse response = new EventSummaryResponse();

            response.EventSummary = new EventSummary();
            // Usage gives a month-and-year title and Weekly the week title; EndDate is exclusive,
            // hence AddDays(-1) for the last day shown. Other request types leave Title unset.
            if (request.RequestType == RequestType.Usage)
            {
                response.EventSummary.Title = request.StartDate.ToString("MMMM yyyy");
            }
            else if (request.RequestType == RequestType.Weekly)
            {
                response.EventSummary.Title = Gardavan.Business.Properties.Resources.week_data_title + " " + request.StartDate.ToShortDateString() + " - " + request.EndDate.AddDays(-1).ToShortDateString();
            }
            response.EventSummary.SummaryDate = request.StartDate;
            response.EventSummary.StartTime = request.StartDate;
            response.EventSummary.EndTime = request.EndDate;
            response.EventSummary.Summaries = new List<EventSummary>();

            try
            {
                foreach (DataEventSummary summary in daily)
                {
                    response.EventSummary.ApneaCount += summary.ApneaCount;
                    response.EventSummary.HypopneaCount += summary.HypopneaCount;
                    response.EventSummary.LeakCount += summary.LeakCount;
                    // The first day with both pressure fields only sets the totals to 0, and later
                    // days add their counts; PressureCount is set to 1 after the loop, so these
                    // sums do not reach the caller.
                    if ((summary.PressureSum != null && summary.PressureCount != null))
                    {
                        if ((response.EventSummary.PressureSum == null && response.EventSummary.PressureCount == null))
                        {
                            response.EventSummary.PressureSum = 0;
                            response.EventSummary.PressureCount = 0;
                        }
                        else
                        {
                            response.EventSummary.PressureCount += (Int32)summary.PressureCount;
                        }
                    }
                    response.EventSummary.LeakTime += summary.LeakTime;
                    response.EventSummary.TreatmentTime += summary.TreatmentTime;
                    response.EventSummary.TotalTreatmentTime += summary.TotalTreatmentTime;
                    // Threshold is copied from the request on every pass, so it is set only when
                    // at least one day exists.
                    response.EventSummary.Threshold = request.Threshold;

                    EventSummary sum = new EventSummary(summary);
                    // The caller's request object is reused for the per-day call: its StartDate
                    // and EndDate are overwritten with each day's range and still hold the last
                    // day's range when this method returns.
                    request.StartDate = summary.StartTime;
                    request.EndDate = summary.EndTime;

                    // Only the slot list from GetHourlyData is kept; its day totals and its
                    // percentile are discarded here.
                    sum.Summaries = GetHourlyData(request).EventSummary.Summaries;
                    // Orders the day's slots by PressureSum ascending so that an index into the
                    // list is a percentile pick; this order stays in the returned Summaries. Equal
                    // values and comparisons involving null return 1.
                    sum.Summaries.Sort((EventSummary a, EventSummary b) =>
                        {
                            if (a.PressureSum < b.PressureSum)
                            {
                                return -1;
                            }
                            return 1;
                        });

                    // A sub-summary without a PressureSum has no value for the percentile.
                    thresHolds.AddRange(sum.Summaries.Where(s => s.PressureSum.HasValue).Select(s => { return (Double)s.PressureSum; }).ToList());

                    // Per-day percentile using the same rounding as GetHourlyData, with the index
                    // taken over every slot of the day; a day with no slots gives index -1 and a
                    // PressureSum of 0.
                    int thresIndex = (int)Math.Round(((double)sum.Summaries.Count) * 0.95) - 1;

                    if (thresIndex >= 0 && thresIndex < sum.Summaries.Count)
                    {
                        sum.PressureSum = sum.Summaries[thresIndex].PressureSum;
                    }
                    else
                    {
                        sum.PressureSum = 0;
                    }

                    response.EventSummary.Summaries.Add(sum);
                }
                response.EventSummary.PressureCount = 1;

                // Days are put in SummaryDate order for output after each day's percentile has
                // been taken.
                response.EventSummary.Summaries = response.EventSummary.Summaries.OrderBy(s => s.SummaryDate).ToList();
                // The range percentile is taken over all slot pressures of all days, not over the
                // daily percentiles; with no values it is 0.
                thresHolds.Sort();
                int indx = (int)Math.Round(((double)thresHolds.Count) * 0.95) - 1;

                if (indx >= 0 && indx < thresHolds.Count)
                {
                    response.EventSummary.PressureSum = thresHolds[indx];
                }
                else
                {
                    response.EventSummary.PressureSum = 0;
                }
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds a view made of whole Sunday-to-Sunday weeks, each week computed by GetDailyData
        /// and added into the range totals.
        /// </summary>
        private EventSummaryResponse GetWeeklyData(EventSummaryRequest request)
        {
            EventSummaryResponse response = new EventSummaryResponse();
            response.EventSummary = new EventSummary();
            if (request.RequestType == RequestType.Monthly)
            {
                response.EventSummary.Title = request.StartDate.ToString("MMMM yyyy");
            }
            response.EventSummary.SummaryDate = request.StartDate;
            // StartDate moves back to the Sunday on or before it and EndDate forward to the Sunday
            // on or after it, so a Wednesday-to-Thursday range becomes Sunday before to Sunday
            // after. These writes change the caller's request object; SummaryDate keeps the
            // requested start because it was set first.
            while (request.StartDate.DayOfWeek != DayOfWeek.Sunday)
            {
                request.StartDate = request.StartDate.AddDays(-1);
            }
            while (request.EndDate.DayOfWeek != DayOfWeek.Sunday)
            {
                request.EndDate = request.EndDate.AddDays(1);
            }
            response.EventSummary.StartTime = request.StartDate;
            response.EventSummary.EndTime = request.EndDate;
            response.EventSummary.Summaries = new List<EventSummary>();

            List<double> thresHolds = new List<double>();

            try
            {
                // One request object serves every week; GetDailyData overwrites its dates on each
                // call, so both are set again at the top of each pass.
                EventSummaryRequest WeeklyDailyRequest = new EventSummaryRequest();
                WeeklyDailyRequest.DeviceId = request.DeviceId;
                // Each pass covers the half-open span from start + 7x days to start + 7(x+1) days;
                // with both ends on Sundays the loop runs a whole number of weeks.
                for (int x = 0; request.StartDate.AddDays(7 * x) < request.EndDate; x++)
                {
                    WeeklyDailyRequest.StartDate = request.StartDate.AddDays(7 * x);
                    WeeklyDailyRequest.EndDate = request.StartDate.AddDays(7 * (x + 1));
                    EventSummary summary = GetDailyData(WeeklyDailyRequest).EventSummary;
                    response.EventSummary.ApneaCount += summary.ApneaCount;
                    response.EventSummary.HypopneaCount += summary.HypopneaCount;
                    response.EventSummary.LeakCount += summary.LeakCount;
                    // A week's PressureSum here is the percentile GetDailyData picked, and its
                    // PressureCount is 1.
                    if ((summary.PressureSum != null && summary.PressureCount != null))
                    {
                        if ((response.EventSummary.PressureSum == null && response.EventSummary.PressureCount == null))
                        {
                            response.EventSummary.PressureSum = 0;
                            response.EventSummary.PressureCount = 0;
                        }
                        // Weeks with a zero percentile are left out; the first week with
                        // pressure sets up the sums and counts like the others.
                        if (summary.PressureSum != 0)
                            thresHolds.Add((Double)summary.PressureSum);
                        response.EventSummary.PressureCount += (Int32)summary.PressureCount;
                    }
                    response.EventSummary.LeakTime += summary.LeakTime;
                    response.EventSummary.TreatmentTime += summary.TreatmentTime;
                    response.EventSummary.TotalTreatmentTime += summary.TotalTreatmentTime;
                    response.EventSummary.Summaries.Add(summary);
                }
                // The range value is the same rounded 95th-percentile pick, taken over the
                // non-zero weekly percentiles.
                thresHolds.Sort();
                int thresIndex = (int)Math.Round(((double)thresHolds.Count) * 0.95) - 1;
                response.EventSummary.PressureSum = thresHolds[(thresIndex < 0 ? 0 : thresIndex)];
                response.EventSummary.PressureCount = 1;
                response.EventSummary.Summaries = response.EventSummary.Summaries.OrderBy(s => s.SummaryDate).ToList();
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Builds summaries on a 10-minute grid in two passes: stored treatment events grouped by
        /// slot, then slots inside stored treatment intervals that the first pass left without a
        /// summary.
        /// </summary>
        public GenerateSummaryResponse GenerateHalfHourlySummaries(GenerateSummaryFullRequest request, int deviceId)
        {
            // The incoming events only bound the time range; the slot pass works on stored
            // treatment events read from the facade for that range. Both lists need at least one
            // dated event, since First is called on each.
            List<Event> events = request.Events.Where(ev => ev.EventDateTime.HasValue).OrderBy(ev => ev.EventDateTime).ToList();
            DateTime dateRange = events.First().EventDateTime.Value;
            DateTime lastTime = events.Last().EventDateTime.Value;
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            List<Event> treatmentevents = database.GetTreatmentEvents(dateRange, lastTime, deviceId).OrderBy(ev => ev.EventDateTime).ToList();

            GenerateSummaryResponse response = new GenerateSummaryResponse();
            try
            {
                dateRange = treatmentevents.First().EventDateTime.Value;
                // The grid starts at the noon that begins the event's noon-to-noon day: an event
                // at 09:30 starts it at noon the day before, one at 14:00 at noon the same day.
                // Noon is a multiple of 10 minutes, so every slot start falls on :00, :10, :20 and
                // so on.
                if (dateRange.Hour < 12)
                {
                    dateRange = new DateTime(dateRange.AddDays(-1).Year, dateRange.AddDays(-1).Month, dateRange.AddDays(-1).Day, 12, 0, 0);
                }
                else
                {
                    dateRange = new DateTime(dateRange.Year, dateRange.Month, dateRange.Day, 12, 0, 0);
                }

                // Each pass takes the events before the next slot boundary and removes them from
                // the pending list; empty slots are stepped over, so the loop ends once the
                // boundary passes the last event.
                while (treatmentevents.Count > 0)
                {
                    DateTime currDate = dateRange;
                    dateRange = dateRange.AddMinutes(10);
                    List<Event> subEvents = treatmentevents.Where(sev => sev.EventDateTime.Value < dateRange).ToList();
                    treatmentevents = treatmentevents.Except(subEvents).ToList();
                    if (subEvents.Count > 0)
                    {
                        // GenerateHalfHourlySummary floors the first event's time to 10 minutes,
                        // which gives currDate because of the grid alignment.
                        GenerateSummaryFullRequest subRequest = new GenerateSummaryFullRequest(subEvents, request.TreatmentStartStops, request.LeakStartStops);
                        EventTreatmentTimeLeakTimeResponse subResponse = GenerateHalfHourlySummary(subRequest);
                        if (subResponse.Status == StatusType.Success)
                        {
                            EventSummary existing = new EventSummary(subResponse);
                            // SummaryDate is the slot start, the key that the second pass checks.
                            existing.SummaryDate = currDate;
                            response.Summaries.Add(existing);
                        }
                    }
                }

                // Fill-in pass with one request object reused for every slot. Its TreatmentEvents
                // is never set, so counts and pressure in these slots stay 0 and only treatment
                // and leak times are computed.
                EventTreatmentTimeLeakTimeRequest sub = new EventTreatmentTimeLeakTimeRequest();
                foreach (EventTreatmentStartStop eventTreatmentStartStop in request.TreatmentStartStops)
                {
                    // Seconds are dropped and the start is rounded up to the next 10-minute mark:
                    // 01:03:40 becomes 01:10, so the partial slot from 01:00 exists only if the
                    // first pass made it.
                    DateTime TreatmentStart = new DateTime(((DateTime)(eventTreatmentStartStop.TreatmentStartDate)).Year, ((DateTime)(eventTreatmentStartStop.TreatmentStartDate)).Month, ((DateTime)(eventTreatmentStartStop.TreatmentStartDate)).Day, ((DateTime)(eventTreatmentStartStop.TreatmentStartDate)).Hour, ((DateTime)(eventTreatmentStartStop.TreatmentStartDate)).Minute, 0);
                    while (TreatmentStart.Minute % 10 != 0)
                    {
                        TreatmentStart = TreatmentStart.AddMinutes(1);
                    }
                    // Slots run while their start lies before the interval stop; a slot already in
                    // the list is skipped, and slots returning NoRecords are not added.
                    while (TreatmentStart < eventTreatmentStartStop.TreatmentStopDate)
                    {
                        if (!response.Summaries.Exists(sum => sum.SummaryDate == TreatmentStart))
                        {
                            sub.StartDate = TreatmentStart;
                            sub.EndDate = TreatmentStart.AddMinutes(10);
                            sub.LeakStartStops = request.LeakStartStops;
                            sub.TreatmentStartStops = request.TreatmentStartStops;
                            EventTreatmentTimeLeakTimeResponse existingresponse = GetEventTreatmentTimeLeakTime(sub);
                            if (existingresponse.Status == StatusType.Success)
                            {
                                EventSummary existing = new EventSummary(existingresponse);
                                existing.SummaryDate = existing.StartTime;
                                response.Summaries.Add(existing);
                            }
                        }
                        TreatmentStart = TreatmentStart.AddMinutes(10);
                    }
                }
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                // This method reports the full exception text, stack trace included, where the
                // others report only the message.
                response.StatusMessage = ex.ToString();
            }

            return response;
        }

        /// <summary>
        /// Same grouping as GenerateHalfHourlySummaries, with noon-to-noon day buckets and no
        /// fill-in pass, so a day without stored treatment events gets no summary.
        /// </summary>
        public GenerateSummaryResponse GenerateDailySummaries(GenerateSummaryFullRequest request, int deviceId)
        {
            List<Event> events = request.Events.Where(ev => ev.EventDateTime.HasValue).OrderBy(ev => ev.EventDateTime).ToList();
            DateTime dateRange = events.First().EventDateTime.Value;
            DateTime lastTime = events.Last().EventDateTime.Value;
            Z1DatabaseFacade database = new Z1DatabaseFacade();
            List<Event> treatmentevents = database.GetTreatmentEvents(dateRange, lastTime, deviceId).OrderBy(ev => ev.EventDateTime).ToList();

            GenerateSummaryResponse response = new GenerateSummaryResponse();
            try
            {
                dateRange = treatmentevents.First().EventDateTime.Value;
                if (dateRange.Hour < 12)
                {
                    dateRange = new DateTime(dateRange.AddDays(-1).Year, dateRange.AddDays(-1).Month, dateRange.AddDays(-1).Day, 12, 0, 0);
                }
                else
                {
                    dateRange = new DateTime(dateRange.Year, dateRange.Month, dateRange.Day, 12, 0, 0);
                }

                while (treatmentevents.Count > 0)
                {
                    DateTime currDate = dateRange;
                    // Example: with the first bucket starting at noon, events before the following
                    // noon go into it and later ones wait for the next pass; a day with no events
                    // is stepped over.
                    dateRange = dateRange.AddDays(1);
                    List<Event> subEvents = treatmentevents.Where(sev => sev.EventDateTime.Value < dateRange).ToList();
                    treatmentevents = treatmentevents.Except(subEvents).ToList();
                    if (subEvents.Count > 0)
                    {
                        GenerateSummaryFullRequest subRequest = new GenerateSummaryFullRequest(subEvents, request.TreatmentStartStops, request.LeakStartStops);
                        EventTreatmentTimeLeakTimeResponse subResponse = GenerateDailySummary(subRequest);
                        if (subResponse.Status == StatusType.Success)
                        {
                            EventSummary existing = new EventSummary(subResponse);
                            existing.SummaryDate = currDate;
                            response.Summaries.Add(existing);
                        }
                    }
                }
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// The window is the 10-minute slot that holds the first event: 01:37:25 steps back to
        /// 01:30:25, and clearing the seconds gives 01:30 to 01:40. Every event in the request is
        /// counted, so callers pass one slot's events.
        /// </summary>
        private EventTreatmentTimeLeakTimeResponse GenerateHalfHourlySummary(GenerateSummaryFullRequest requestIn)
        {
            List<Event> events = requestIn.Events;
            EventTreatmentTimeLeakTimeRequest request = new EventTreatmentTimeLeakTimeRequest();
            request.StartDate = events.First().EventDateTime.Value;
            while (request.StartDate.Minute % 10 != 0)
            {
                request.StartDate = request.StartDate.AddMinutes(-1);
            }
            request.StartDate = new DateTime(request.StartDate.Year, request.StartDate.Month, request.StartDate.Day, request.StartDate.Hour, request.StartDate.Minute, 0);
            request.EndDate = request.StartDate.AddMinutes(10);
            request.TreatmentEvents = events;
            request.TreatmentStartStops = requestIn.TreatmentStartStops;
            request.LeakStartStops = requestIn.LeakStartStops;

            return GetEventTreatmentTimeLeakTime(request);
        }

        /// <summary>
        /// The window is the 24-hour noon-to-noon day of the first event; a first event at 03:00
        /// gives noon the day before to noon that day.
        /// </summary>
        public EventTreatmentTimeLeakTimeResponse GenerateDailySummary(GenerateSummaryFullRequest requestIn)
        {
            List<Event> events = requestIn.Events;
            EventTreatmentTimeLeakTimeRequest request = new EventTreatmentTimeLeakTimeRequest();
            request.StartDate = events.First().EventDateTime.Value;
            if (request.StartDate.Hour < 12)
            {
                request.StartDate = new DateTime(request.StartDate.AddDays(-1).Year, request.StartDate.AddDays(-1).Month, request.StartDate.AddDays(-1).Day, 12, 0, 0);
            }
            else
            {
                request.StartDate = new DateTime(request.StartDate.Year, request.StartDate.Month, request.StartDate.Day, 12, 0, 0);
            }

            request.EndDate = request.StartDate.AddHours(24);
            request.TreatmentEvents = events;
            request.TreatmentStartStops = requestIn.TreatmentStartStops;
            request.LeakStartStops = requestIn.LeakStartStops;

            return GetEventTreatmentTimeLeakTime(request);
        }

        /// <summary>
        /// Entry point for newly received events. It drops P records, adds stored events where the
        /// new data touches the first or last summarized day, and loads stored intervals for the
        /// whole span. It then builds and saves daily summaries before 10-minute ones.
        /// </summary>
        public GenerateSummaryResponse GenerateSummaries(GenerateSummaryRequest requestIn, int deviceId)
        {
            GenerateSummaryResponse response = new GenerateSummaryResponse();

            GenerateSummaryFullRequest request = new GenerateSummaryFullRequest();
            request.Events = requestIn.Events;
            var newevents = request.Events.Where(ev => ev.EventType != DatabaseRecordType.P)
                                                    .ToList();
            request.Events = newevents;
            DateTime? lastSummaryDate = GetNewestSummary(new Request(), deviceId).StartDateTime;
            DateTime? firstSummaryDate = GetOldestSummary(new Request(), deviceId).StartDateTime;
            // Events that fall in the last summarized day also need that day's stored treatment
            // events. Otherwise the rebuilt daily summary would cover only part of the day. The
            // date becomes the noon that ends that day.
            if (lastSummaryDate != null && lastSummaryDate.Value != DateTime.MinValue)
            {
                newevents = request.Events.Where(ev => ev.EventDateTime > ((DateTime)lastSummaryDate))
                                                        .ToList();
                if (lastSummaryDate.Value.Hour < 12)
                {
                    lastSummaryDate = lastSummaryDate.Value.AddDays(-1);
                }
                // Example: a newest summary at 09:00 maps to noon that same day, one at 15:00 to
                // noon the next day. New events after the newest summary and up to that noon pull
                // in the stored events of the 24 hours before it.
                lastSummaryDate = new DateTime(lastSummaryDate.Value.Year, lastSummaryDate.Value.Month, lastSummaryDate.Value.Day, 12, 0, 0).AddDays(1);
                if (newevents.Where(ev => ev.EventDateTime <= lastSummaryDate).ToList().Count > 0)
                {
                    List<Event> olderevents = new Z1DatabaseFacade().GetTreatmentEvents(lastSummaryDate.Value.AddDays(-1), lastSummaryDate.Value, deviceId);
                    request.Events.AddRange(olderevents);
                }
            }

            // Mirror for the oldest summary: firstSummaryDate becomes the noon that begins its
            // day, and new events before the oldest summary but at or after that noon pull in that
            // day's stored events.
            if (firstSummaryDate != null && firstSummaryDate.Value != DateTime.MinValue)
            {
                newevents = request.Events.Where(ev => ev.EventDateTime < firstSummaryDate)
                                                        .ToList();
                if (firstSummaryDate.Value.Hour < 12)
                {
                    firstSummaryDate = firstSummaryDate.Value.AddDays(-1);
                }
                firstSummaryDate = new DateTime(firstSummaryDate.Value.Year, firstSummaryDate.Value.Month, firstSummaryDate.Value.Day, 12, 0, 0);
                if (newevents.Where(ev => ev.EventDateTime >= firstSummaryDate).ToList().Count > 0)
                {
                    // The stored events of the first summarized day are added.
                    List<Event> olderevents = new Z1DatabaseFacade().GetTreatmentEvents(firstSummaryDate.Value, firstSummaryDate.Value.AddDays(1), deviceId);
                    request.Events.AddRange(olderevents);
                }
            }

            try
            {
                // With no events left after filtering, nothing is read or saved and the result is
                // still Success.
                if (request.Events.Count > 0)
                {
                    // The interval span runs from the earliest to the latest event, stored events
                    // included; Min and Max over nullable times ignore null ones.
                    DateTime fTime = request.Events.Min(ev => ev.EventDateTime).Value;
                    DateTime eTime = request.Events.Max(ev => ev.EventDateTime).Value;
                    EventTreatmentStartStopRequest requestTreatmentStartStop = new EventTreatmentStartStopRequest(fTime, eTime, deviceId);
                    EventTreatmentStartStopResponse responseTreatmentStartStop = GetEventTreatmentStartStop(requestTreatmentStartStop);
                    // A failed step ends the method with SystemError and its message.
                    if (responseTreatmentStartStop.Status != StatusType.Success) throw new Exception(responseTreatmentStartStop.StatusMessage);
                    request.TreatmentStartStops = responseTreatmentStartStop.EventTreatmentStartStops;

                    EventLeakStartStopRequest requestLeakStartStop = new EventLeakStartStopRequest(fTime, eTime, deviceId);
                    EventLeakStartStopResponse responseLeakStartStop = GetEventLeakStartStop(requestLeakStartStop);
                    if (responseLeakStartStop.Status != StatusType.Success) throw new Exception(responseLeakStartStop.StatusMessage);
                    request.LeakStartStops = responseLeakStartStop.EventLeakStartStops;
                    // Daily summaries are saved before the 10-minute ones are built, so a failure
                    // in the second step leaves the daily ones stored while the result is
                    // SystemError.
                    DatabaseEngine database = new DatabaseEngine();

                    GenerateSummaryResponse dailySummariesResponse = GenerateDailySummaries(request, deviceId);
                    if (dailySummariesResponse.Status != StatusType.Success) throw new Exception(dailySummariesResponse.StatusMessage);
                    SaveSummariesRequest dailySummariesSaveRequest = new SaveSummariesRequest();
                    dailySummariesSaveRequest.Summaries = dailySummariesResponse.Summaries;
                    database.SaveDailySummaries(dailySummariesSaveRequest, deviceId);

                    GenerateSummaryResponse halfHourlySummariesResponse = GenerateHalfHourlySummaries(request, deviceId);
                    if (halfHourlySummariesResponse.Status != StatusType.Success) throw new Exception(halfHourlySummariesResponse.StatusMessage);
                    SaveSummariesRequest halfHourlySummariesSaveRequest = new SaveSummariesRequest();
                    halfHourlySummariesSaveRequest.Summaries = halfHourlySummariesResponse.Summaries;
                    database.SaveHalfHourlySummaries(halfHourlySummariesSaveRequest, deviceId);

                }
                response.Status = StatusType.Success;
            }
            catch (Exception ex)
            {
                response.Status = StatusType.SystemError;
                response.StatusMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Writes summaries to a single-column DataTable, one encrypted text row per line. Each
        /// section is a row with the chart type name, then for each summary its own row, a "===="
        /// row, one row per sub-summary and a closing "====" row. ImportSummaries reads this layout
        /// back.
        /// </summary>
        public DataTable ExportSummaries(ExportSummariesRequest request)
        {
            DataTable ExportData = new DataTable();
            // One unnamed column, so each Rows.Add call with a single value fills a whole row.
            ExportData.Columns.Add();
            foreach (KeyValuePair<ChartType, List<EventSummary>> s in request.ExportData)
            {
                exportSectionHeader(ref ExportData, s);
                foreach (EventSummary summary in s.Value)
                {
                    exportMainSummary(ref ExportData, summary);
                }
            }
            return ExportData;
        }

        private void exportSectionHeader(ref DataTable ExportData, KeyValuePair<ChartType, List<EventSummary>> dict)
        {
            ExportData.Rows.Add(Crypt.Encrypt(dict.Key.ToString()));
        }

        private void exportMainSummary(ref DataTable ExportData, EventSummary summary)
        {
            // Joining a one-element array returns summary.ToString() unchanged, so the row holds
            // whatever EventSummary.ToString writes and EventSummary(string) must parse on import.
            ExportData.Rows.Add(Crypt.Encrypt(string.Join(",", new string[] { summary.ToString() })));
            ExportData.Rows.Add(Crypt.Encrypt("===="));
            exportSubSummaries(ref ExportData, summary.Summaries);
            ExportData.Rows.Add(Crypt.Encrypt("===="));
        }

        private void exportSubSummaries(ref DataTable ExportData, List<EventSummary> summaries)
        {
            foreach (EventSummary summary in summaries)
            {
                ExportData.Rows.Add(Crypt.Encrypt(string.Join(",", new string[] { summary.ToString() })));
            }
        }

        /// <summary>
        /// Reads a file in the layout ExportSummaries writes, line by line, into one dictionary per
        /// chart type keyed by SummaryDate.
        /// </summary>
        public Dictionary<ChartType, Dictionary<DateTime, EventSummary>> ImportSummaries(ImportSummariesRequest request)
        {
            string[] importFile = File.ReadAllLines(request.FileName);
            Dictionary<ChartType, Dictionary<DateTime, EventSummary>> Data = new Dictionary<ChartType, Dictionary<DateTime, EventSummary>>();
            bool subSummary = false;
            ChartType currsection = ChartType.Unknown;
            Data.Add(ChartType.Daily, new Dictionary<DateTime, EventSummary>());
            Data.Add(ChartType.Weekly, new Dictionary<DateTime, EventSummary>());
            Data.Add(ChartType.Monthly, new Dictionary<DateTime, EventSummary>());
            // Only these four sections exist; a summary line before any section header still has
            // currsection Unknown and fails the dictionary lookup with KeyNotFoundException.
            Data.Add(ChartType.Usage, new Dictionary<DateTime, EventSummary>());

            foreach (string s in importFile)
            {
                // Lines that Decrypt returns as null are skipped.
                string line = Crypt.Decrypt(s);

                if (line == null) { continue; }

                // Section names switch the target dictionary, and "====" toggles between top-level
                // and sub-summary mode, so each pair of markers brackets one summary's
                // sub-summaries.
                if (line == ChartType.Daily.ToString()) { currsection = ChartType.Daily; }
                else if (line == ChartType.Weekly.ToString()) { currsection = ChartType.Weekly; }
                else if (line == ChartType.Monthly.ToString()) { currsection = ChartType.Monthly; }
                else if (line == ChartType.Usage.ToString()) { currsection = ChartType.Usage; }
                else if (line == "====") { subSummary = !subSummary; }
                else
                {
                    EventSummary newsum = new EventSummary(line);
                    if (!subSummary)
                    {
                        // Two top-level summaries with the same SummaryDate in one section make
                        // Dictionary.Add throw ArgumentException, which is not caught here.
                        Data[currsection].Add(newsum.SummaryDate, newsum);
                    }
                    else
                    {
                        // A sub-summary goes to the last entry that enumeration of the section's
                        // dictionary yields; with no entry in that section yet, Last throws.
                        Data[currsection].Last().Value.Summaries.Add(newsum);
                    }
                }
            }
            return Data;
        }
    }
}
