/*
 * Holds a typed list of bookings loaded from data table rows, with lookups, validation, edit and
 * cancel grouping, and output as XML fragments and iCalendar event text. Loading builds one T per
 * row through its parameterless constructor and Load. The two-table overload also fills a
 * per-grouping event count map that NumberOfEventsForGrouping reads. CheckBookingConflicts runs
 * BookingInConflict on every booking, and that check reads the message and flag properties, so
 * callers must set them before validating. LastBooking, LastBookingStart, FirstBookingStart and
 * FirstBookingEnd sort the collection in place, which changes the order that later lookups and XML
 * output see.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;


namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
  /// <summary>
  /// The new() constraint lets the loaders create a T for each data row without knowing its
  /// concrete type.
  /// </summary>
  [Serializable]
  public class BookingsCollection<T> : Ems.Reservations.BookingsCollection where T : Booking, new()
  {
    /// <summary>
    /// Each row becomes one booking in table order. Rows are appended to what the collection
    /// already holds, because nothing is cleared first.
    /// </summary>
    public override void LoadCollectionFromTable(DataTable bookings)
    {
      if (bookings == null)
      {
        throw new ArgumentNullException("bookings", "DataTable cannot be null");
      }

      foreach (DataRow row in bookings.Rows)
      {
        T booking = new T();
        booking.Load(row);

        Add(booking);
      }
    }

    /// <summary>
    /// Bookings are added before the grouping table is read, so a failure in the second loop leaves
    /// the bookings already added.
    /// </summary>
    public void LoadCollectionFromTable(DataTable bookings,DataTable eventsPerGrouping)
    {
      if (bookings == null)
      {
        throw new ArgumentNullException("bookings", "DataTable cannot be null");
      }

      if (eventsPerGrouping == null)
      {
        throw new ArgumentNullException("eventsPerGrouping", "DataTable cannot be null");
      }

      foreach (DataRow row in bookings.Rows)
      {
        T booking = new T();
        booking.Load(row);

        Add(booking);
      }

      foreach (DataRow row in eventsPerGrouping.Rows)
      {
        // A GroupByPart value that parses as a date is reduced to its date part in the current
        // culture's short date format, so a value with a time of day keys the same as that day.
        // Callers of NumberOfEventsForGrouping must pass keys in that same format.
        string grouping = row["GroupByPart"].ToString();
        DateTime groupingDate;
        if (DateTime.TryParse(grouping, out groupingDate))
        {
          grouping = groupingDate.Date.ToShortDateString();
        }
        // Dictionary.Add throws on a key that already exists. Two rows that reduce to the same
        // day, or a second call of this overload, raise an ArgumentException here.
        _eventsPerGrouping.Add(grouping, Core.Utilities.GetInt(row["NumberOfEvents"]));
      }

    }
    /// <summary>
    /// Returns 0 for a grouping that was never loaded, so the caller needs no separate existence
    /// check.
    /// </summary>
    public int NumberOfEventsForGrouping(string grouping)
    {
      if (_eventsPerGrouping.ContainsKey(grouping))
      {
        return _eventsPerGrouping[grouping];
      }
      else
      {
        return 0;
      }
        
    }

    /// <summary>
    /// 31 is only the initial capacity, and the map grows past it as needed.
    /// </summary>
    private Dictionary<string, int> _eventsPerGrouping = new Dictionary<string, int>(31);


    /// <summary>
    /// Compares the Guid's default string form by ordinal equality, so the argument must match that
    /// format and letter case exactly. Returns null when no booking matches.
    /// </summary>
    public T GetByGuid(string bookingGuid)
    {
      foreach (T booking in this)
      {
        var guid = booking.BookingGuid;
        if (guid.ToString() == bookingGuid)
        {
          return booking;
        }
      }
      return null;
    }

    /// <summary>
    /// Determines whether or not to check room capacities
    /// </summary>
    public bool ValidateRoomCapacities { get; set; }

    /// <summary>
    /// Determines whether or not the Setup Count section is showing
    /// </summary>
    public bool SetupCountInCartShown { get; set; }

    /// <summary>
    /// For a given PAM event, we should be able to determine which booking
    /// gave the user the right to edit or cancel the booking. If any booking
    /// in the set, provides this right, then all bookings, in the set can be edited,
    /// and all can cancelled. We only want to add the Edit link on one row in this set
    /// so clicking it edits the whole set. Even if all bookings are not 'active' (meaning
    /// we're keeping around a cancelled booking that gave the user the right to edit or cancel)
    /// we still take the booking id as the reference for editing and cancelling. Use the 
    /// PamOrVCEditId as the booking id, to add the Edit link to one row in each set. Use/check the 
    /// PamOrVCCanCacel property, on each row to show/not show the Cancel link.
    /// </summary>
    public void SetPamEditAndCanCancel()
    {
      //Need to call this from the bookings cart page, cancelation summary page, and admin event

      //key      = pam event date
      //reservationsPerDate = reservations which take place on key date
      var reservationsPerEventDate = new Dictionary<DateTime, List<ReservationSummaryBooking>>();

      // Each item is cast to ReservationSummaryBooking. A collection holding other booking types
      // throws InvalidCastException here. Sets are keyed on exact EventGmtStart values, time
      // included.
      foreach (ReservationSummaryBooking reservation in this)
      {
        if (!reservationsPerEventDate.ContainsKey(reservation.EventGmtStart))
        {
          //The first time the reservation with this EventGmtStart shows, create a list for it
          reservationsPerEventDate.Add(reservation.EventGmtStart, new List<ReservationSummaryBooking>());
        }
        reservationsPerEventDate[reservation.EventGmtStart].Add(reservation);
      }

      foreach (DateTime key in reservationsPerEventDate.Keys)
      {
        List<ReservationSummaryBooking> reservationSet = reservationsPerEventDate[key];
        // An edit id of 0 means no row in the set gets the Edit link.
        int tempId = 0;
        var canCancelBooking = false;

        //First check if the PAM event host is cancelled. If it's not cancelled,
        //the we just want the link on it. 
        //If it's cancelled, we don't need the link, and we leave tempId = 0.
        var hostReservation = reservationSet.FirstOrDefault(a => a.IsHost);
        // A set without a host, or with a cancelled host, falls through to the scan below.
        if (hostReservation != null)
        {
          if (hostReservation.StatusType != StatusType.Cancel)
          {
            tempId = hostReservation.Id;
          }
        }

        foreach (ReservationSummaryBooking reservation in reservationSet)
        {
          // Example: a set of host 5 (cancelled), then 7 and 9 (both active) gives tempId 7. If
          // every booking is cancelled, tempId stays 0.
          if (reservation.StatusType != StatusType.Cancel && tempId == 0)
          {
            //If the host was Cancelled, the edit id is the first
            //non-cancelled booking in the set, then the edit link will be on this booking
            tempId = reservation.Id;
          }

          if (reservation.AllowCancel)
          {
            //If any reservations in the set give a 'right'  to the user to cancel, then
            //there will be a cancel link for each reservation in the set
            canCancelBooking = true;
          }

          // The break only shortens the scan. The final loop still writes to every member of the
          // set.
          if (tempId > 0 && canCancelBooking)
          {
            //Once both the edit id and the cancel right are known,
            //the rest of the set does not need to be checked
            break;
          }
        }

        foreach (ReservationSummaryBooking reservation in reservationSet)
        {
          //Sets whether or not reservations in the same set can be edited or cancelled
          reservation.PamOrVCEditId = tempId;
          reservation.PamOrVCCanCacel = canCancelBooking;
        }
      }
    }

    /// <summary>
    /// Returns true if any booking is in conflict. Every booking is still visited, so each one ends
    /// with its own ConflictMessage.
    /// </summary>
    public bool CheckBookingConflicts(int maxBookingAllowedForTemplate, bool isVideoConference)
    {
      bool bookingInConflict = false;
      int nonDeletedCounter = 0;
      foreach (T booking in this)
      {
        //this counts how many non deleted room booking exists
        if (booking.CancelReasonId <= 0 && booking.RoomId > 0)
          nonDeletedCounter++;

        //validate and setting a specific booking's ConflictMessage property only if its valid
        //if one is not valid, then we want to display a auto-post error, because there was a problem
        //with at least one of the booking
        booking.ConflictMessage = "";
        // The template limit is checked only when no other conflict was found. Example: with a
        // limit of 2 and three active room bookings, the third and any later ones get
        // MaxBookingViolationMessage.
        if (BookingInConflict(booking, isVideoConference))
          bookingInConflict = true;
        else if (nonDeletedCounter > maxBookingAllowedForTemplate)
        {
          bookingInConflict = true;
          booking.ConflictMessage = MaxBookingViolationMessage;
        }
      }
      return bookingInConflict;
    }

    /// <summary>
    /// These message properties are caller-supplied text that BookingInConflict copies onto a
    /// failing booking.
    /// </summary>
    public string MaxBookingViolationMessage { get; set; }

    public string BookingConflictMessage  { get; set; }

    public string OpeningHoursViolationMessage { get; set; }

    public string ClosingHoursViolationMessage  { get; set; }

    public string BuildingClosureViolationMessage { get; set; }

    public string FirstDateViolationMessage  { get; set; }

    public string SameBuildingViolationMessage  { get; set; }

    public string SetupCountVoliationMessage  { get; set; }

    /// <summary>
    /// The minimum and maximum capacity messages are used as format strings, and {0} receives the
    /// room's capacity value.
    /// </summary>
    public string MinCapacityVoliationMessage  { get; set; }

    public string MaxCapacityVoliationMessage  { get; set; }

    public string NoTempRoomDescription { get; set; }

    /// <summary>
    /// The checks run in a fixed order. The first one that fails sets ConflictMessage and returns
    /// true, so a booking only ever carries one message.
    /// </summary>
    public bool BookingInConflict(T bookingToValidate, bool isVideoConference)
    {
      
      if (bookingToValidate.BuildingHoursViolation > 0)
      {
        // A positive violation value that matches none of these cases still returns true, and
        // ConflictMessage keeps whatever it held before.
        switch (bookingToValidate.BuildingHoursViolation)
        {
          case (int)BookingValidationType.OpeningHours:
            bookingToValidate.ConflictMessage = OpeningHoursViolationMessage;
            break;
          case (int)BookingValidationType.ClosingHours:
            bookingToValidate.ConflictMessage = ClosingHoursViolationMessage;
            break;
          case (int)BookingValidationType.BuildingClosureDate:
            bookingToValidate.ConflictMessage = BuildingClosureViolationMessage;
            break;
          case (int)BookingValidationType.FirstDateEmpty:
            bookingToValidate.ConflictMessage = FirstDateViolationMessage;
            break;
        }
        return true;
      }


      // The booking is compared against every other booking in the collection whose room is one of
      // its room's related rooms. It skips itself by BookingGuid, not by reference.
      foreach (IRoom room in bookingToValidate.Room.RelatedRooms)
      {
        for (int i = 0; i < Count; i++)
        {
          if (room.Id == this[i].Room.Id && bookingToValidate.BookingGuid != this[i].BookingGuid)
          {
            // The comparisons are strict, so bookings that only touch, where one ends at 10:00 and
            // the next starts at 10:00, do not conflict. Identical ranges always conflict.
            if ((bookingToValidate.TimeBookingStart > this[i].TimeBookingStart && bookingToValidate.TimeBookingStart < this[i].TimeBookingEnd) ||
                (bookingToValidate.TimeBookingEnd > this[i].TimeBookingStart && bookingToValidate.TimeBookingEnd < this[i].TimeBookingEnd) ||
                (bookingToValidate.TimeBookingStart == this[i].TimeBookingStart && bookingToValidate.TimeBookingEnd == this[i].TimeBookingEnd))
            {
              bookingToValidate.ConflictMessage = BookingConflictMessage;
              return true;
            }
          }
        }
      }

      if (ValidateRoomCapacities)
      {
        // The minimum is always enforced. Example: a room with MinCapacity 10 and a SetupCount of
        // 4 formats the message with 10.
        if (bookingToValidate.SetupCount < bookingToValidate.Room.MinCapacity)
        {
          bookingToValidate.ConflictMessage = String.Format(CultureInfo.CurrentCulture, MinCapacityVoliationMessage, bookingToValidate.Room.MinCapacity);
          return true;
        }

        // A Capacity of 0 skips the maximum check. Example: Capacity 50 with a SetupCount of 60
        // fails and reports 50.
        if (bookingToValidate.SetupCount > bookingToValidate.Room.Capacity && bookingToValidate.Room.Capacity > 0)
        {
          bookingToValidate.ConflictMessage = String.Format(CultureInfo.CurrentCulture, MaxCapacityVoliationMessage, bookingToValidate.Room.Capacity);
          return true;
        }
      }

      //Check if Room override desciption is set but no description was given
      if (bookingToValidate.Room.IsOverrideDescription && string.IsNullOrEmpty(bookingToValidate.Room.OverrideDescription))
      {
        bookingToValidate.ConflictMessage = NoTempRoomDescription;
        return true;
      }


      // When the setup count section is shown, each booking needs a positive count.
      if (SetupCountInCartShown && bookingToValidate.SetupCount <= 0)
      {
        bookingToValidate.ConflictMessage = SetupCountVoliationMessage;

        return true;
      }

      return false;
    }

    /// <summary>
    /// Sorts the collection itself by TimeBookingStart, descending, and returns the first item.
    /// This reorders the list for every later caller. It cannot work on an empty collection.
    /// </summary>
    public T LastBooking
    {
      get
      {
        Collection<PropertySorter> properties = new Collection<PropertySorter>
        {
          new PropertySorter("TimeBookingStart", ListSortDirection.Descending)
        };

        Sort(new GenericComparer<Ems.Reservations.Booking>(properties));

        return (T)this[0];
      }
    }

    public DateTime FirstBookingStart
    {
      get
      {
        Collection<PropertySorter> properties = new Collection<PropertySorter>
        {
          new PropertySorter(
            "TimeBookingStart", ListSortDirection.Ascending)
        };

        // Sorting uses booking start, but the returned value is the event start of that booking.
        Sort(new GenericComparer<Ems.Reservations.Booking>(properties));

        return this[0].TimeEventStart;
      }
    }

    public DateTime FirstBookingEnd
    {
      get
      {
        Collection<PropertySorter> properties = new Collection<PropertySorter>
        {
          new PropertySorter("TimeBookingStart", ListSortDirection.Ascending)
        };

        Sort(new GenericComparer<Ems.Reservations.Booking>(properties));

        // Uses the same ascending sort, so this is the event end of the booking that starts first,
        // not the latest end.
        return this[0].TimeEventEnd;
      }
    }

    public bool HaveNonWeekendDate
    {
      get
      {
        // Returns true at the first event starting Monday through Friday. An empty collection
        // gives false.
        foreach (T booking in this)
        {
          if (booking.TimeEventStart.DayOfWeek != DayOfWeek.Saturday
              && booking.TimeEventStart.DayOfWeek != DayOfWeek.Sunday)
          {
            return true;
          }
        }

        return false;
      }
    }

    public T GetByRoomId(int roomId)
    {
      // Returns the first match in the current order, which an earlier sorting property may have
      // changed. Returns null when none match.
      foreach (T booking in this)
      {
        if (booking.RoomId == roomId)
        {
          return booking;
        }
      }

      return null;
    }

    public T GetById(int id)
    {
      foreach (T booking in this)
      {
        if (booking.Id == id)
        {
          return booking;
        }
      }

      return null;
    }

    public bool HaveBookingOnDate(DateTime d)
    {
      // Compares calendar dates only, ignoring the time of day on both sides.
      foreach (T b in this)
      {
        if (b.TimeEventStart.Date == d.Date)
          return true;
      }

      return false;
    }

    public bool CanCancelAllBookings
    {
      get
      {
        // An empty collection yields true.
        foreach (T booking in this)
        {
          //If this is a temp room reservation, then act like it has a cancel link, because it's just a reservation
          if (!booking.AllowCancel && booking.OriginalRoomId != -1)
          {
            return false;
          }
        }

        return true;
      }
    }

    public DateTime LastBookingStart
    {
      // This is the event start of the booking with the latest booking start, and it re-sorts the
      // collection as LastBooking does.
      get { return LastBooking.TimeEventStart; }
    }

    /// <summary>
    /// Returns distinct GMT starts in ascending order. Duplicates are filtered with a linear
    /// Contains before the sort.
    /// </summary>
    public DateTime[] GmtStarts()
    {
      List<DateTime> starts = new List<DateTime>();

      foreach (T booking in this)
      {
        DateTime start = booking.GmtStart;

        if (!starts.Contains(start))
        {
          starts.Add(start);
        }
      }

      DateTime[] arr = new DateTime[starts.Count];
      starts.Sort();
      starts.CopyTo(arr);

      return arr;
    }

    public DateTime[] GmtEnds()
    {
      List<DateTime> ends = new List<DateTime>();

      foreach (T booking in this)
      {
        DateTime end = booking.GmtEnd;

        if (!ends.Contains(end))
        {
          ends.Add(end);
        }
      }

      DateTime[] arr = new DateTime[ends.Count];
      ends.Sort();
      ends.CopyTo(arr);

      return arr;
    }

    #region xml outputs

    public string ToBuildingXml()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "buildings");

      List<int> buildingIds = new List<int>();

      // One element is written per distinct building id, in the order each id is first seen.
      foreach (T booking in this)
      {
        if (!buildingIds.Contains(booking.BuildingId))
        {
          writer.WriteStartElement("building");
          writer.WriteAttributeString("id", booking.BuildingId.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();

          buildingIds.Add(booking.BuildingId);
        }
      }

      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToRoomsXml()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "rooms");

      List<int> roomIds = new List<int>();

      foreach (T booking in this)
      {
        // One element is written per distinct room id, in first-seen order.
        if (!roomIds.Contains(booking.RoomId))
        {
          writer.WriteStartElement("room");
          writer.WriteAttributeString("id", booking.RoomId.ToString(CultureInfo.InvariantCulture));
          writer.WriteEndElement();

          roomIds.Add(booking.RoomId);
        }
      }

      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToXml(int reserveStatusId, int requestSatusId, int conflictStatusId)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "bookings");

      foreach (T booking in this)
      {
        writer.WriteStartElement("booking");

        writer.WriteAttributeString("rId", booking.Room.Id.ToString(CultureInfo.InvariantCulture));
        // The "u" format ends in a literal Z. The substring drops it, so a value like "…
        // 10:30:00Z" is written as "… 10:30:00".
        writer.WriteAttributeString("start", booking.GmtStart.ToString("u", CultureInfo.InvariantCulture).Substring(0, booking.GmtStart.ToString("u", CultureInfo.InvariantCulture).Length - 1));
        writer.WriteAttributeString("end", booking.GmtEnd.ToString("u", CultureInfo.InvariantCulture).Substring(0, booking.GmtEnd.ToString("u", CultureInfo.InvariantCulture).Length - 1));
        writer.WriteAttributeString("stId", booking.SetupTypeId.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("etId", booking.EventTypeId.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("sc", booking.SetupCount.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("od", booking.Room.IsOverrideDescription ? booking.Room.OverrideDescription : String.Empty);
        writer.WriteAttributeString("isHost", booking.IsHost ? "1" : "0");

        // Reserve, Request and Conflict records map to the matching status id argument. Any other
        // RecordType writes no sId attribute.
        switch (booking.Room.RecordType)
        {
          case RoomRequestType.Conflict:
            writer.WriteAttributeString("sId", conflictStatusId.ToString(CultureInfo.InvariantCulture));
            break;
          case RoomRequestType.Request:
            writer.WriteAttributeString("sId", requestSatusId.ToString(CultureInfo.InvariantCulture));
            break;
          case RoomRequestType.Reserve:
            writer.WriteAttributeString("sId", reserveStatusId.ToString(CultureInfo.InvariantCulture));
            break;
        }

        writer.WriteEndElement();
      }

      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToAddServicesXml()
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "bookings");

      foreach (T booking in this)
      {
        writer.WriteStartElement("booking");
        writer.WriteAttributeString("id", booking.Id.ToString());
        writer.WriteEndElement();
      }
      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToPamEditXml()
    {
      // An empty collection returns an empty string rather than an empty root element.
      if (Count == 0)
      {
        return string.Empty;
      }
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "bookings");

      foreach (T booking in this)
      {
        writer.WriteStartElement("booking");
        writer.WriteAttributeString("id", booking.Id.ToString());
        writer.WriteAttributeString("roomId", booking.RoomId.ToString());
        writer.WriteEndElement();
      }
      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToPamManageBookingsCancelXml()
    {
      if (Count == 0)
      {
        return string.Empty;
      }

      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "Bookings");

      foreach (T booking in this)
      {
        // Only bookings whose RoomId is -1 are written. AllBookingsCancelled treats those as
        // cancelled.
        if (booking.RoomId == -1)
        {
          writer.WriteStartElement("Data");
          writer.WriteAttributeString("ID", booking.Id.ToString());
          writer.WriteAttributeString("cancelReasonId", booking.CancelReasonId.ToString());
          writer.WriteAttributeString("cancelNotes", booking.CancelReasonNotes);

          writer.WriteEndElement();
        }
      }

      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public string ToPamManageBookingsSaveXml()
    {
      if (Count == 0)
      {
        return string.Empty;
      }
      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      XmlTextWriter writer = XmlHelper.GetWriter(sb, "bookings");

      foreach (T booking in this)
      {
        writer.WriteStartElement("booking");

        writer.WriteAttributeString("id", booking.Id.ToString());
        writer.WriteAttributeString("roomId", booking.RoomId.ToString());
        writer.WriteAttributeString("setupTypeId", booking.SetupTypeId.ToString());
        writer.WriteAttributeString("estimatedCount", booking.SetupCount.ToString());
        writer.WriteAttributeString("changeCounter", booking.ChangeCounter.ToString());
        writer.WriteAttributeString("originalRoomId", booking.OriginalRoomId.ToString());
        writer.WriteAttributeString("canEdit", booking.CanEdit ? "1" : "0");
        
        writer.WriteAttributeString("canCancel", booking.AllowCancel ? "1" : "0");
        writer.WriteAttributeString("cancelReasonId", booking.CancelReasonId.ToString());
        writer.WriteAttributeString("cancelNotes", booking.CancelReasonNotes);
        // The temp room description is written whether or not the override flag is set, unlike
        // "od" in ToXml.
        writer.WriteAttributeString("tempRoomDescription", booking.Room.OverrideDescription);

        writer.WriteEndElement();
      }

      XmlHelper.CleanUpWriter(writer);

      return sb.ToString();
    }

    public bool AllBookingsCancelled
    {
      get
      {
        // An empty collection counts as all cancelled. Any RoomId of 0 or above means at least one
        // booking is still active.
        if (Count == 0)
        {
          return true;
        }

        foreach (T booking in this)
        {
          if (booking.RoomId > -1)
          {
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// Produces only VEVENT blocks, so the caller supplies the surrounding calendar. A bookingId of
    /// 0 emits every booking, and any other value emits just that booking.
    /// </summary>
    public string ToIcsEvents(bool isEnterprise, bool generateAsTentative, int bookingId)
    {
      System.Text.StringBuilder sb=new System.Text.StringBuilder();
      foreach (T booking in this)
      {
        if (bookingId == 0 || bookingId == booking.Id)
        {
          sb.AppendFormat("BEGIN:VEVENT{0}",Environment.NewLine);
          sb.AppendFormat("UID:booking{0}{1}", booking.Id, Environment.NewLine);
          sb.AppendFormat("SUMMARY:{0}{1}", booking.EventName, Environment.NewLine);
          sb.AppendFormat("LOCATION:{0}{1}", booking.LocationDisplay, Environment.NewLine);
          // Enterprise output writes EventGmtStart as stored, with a Z suffix. The other branch
          // first calls ToUniversalTime, which converts Local and Unspecified kinds and leaves Utc
          // values unchanged.
          if (isEnterprise)
          {
            sb.AppendFormat("DTSTART;TZID=GMT:{0}{1}", booking.EventGmtStart.ToString("yyyyMMdd\\THHmmss\\Z", CultureInfo.InvariantCulture), Environment.NewLine);
            sb.AppendFormat("DTEND;TZID=GMT:{0}{1}", booking.EventGmtEnd.ToString("yyyyMMdd\\THHmmss\\Z", CultureInfo.InvariantCulture), Environment.NewLine);
          }
          else
          {
            sb.AppendFormat("DTSTART:{0}{1}", booking.EventGmtStart.ToUniversalTime().ToString("yyyyMMdd\\THHmmss\\Z", CultureInfo.InvariantCulture), Environment.NewLine);
            sb.AppendFormat("DTEND:{0}{1}", booking.EventGmtEnd.ToUniversalTime().ToString("yyyyMMdd\\THHmmss\\Z", CultureInfo.InvariantCulture), Environment.NewLine);
          }
          // The stamp is the generation time, so output for the same bookings differs on each
          // call.
          sb.AppendFormat("DTSTAMP:{0}{1}", DateTime.Now.ToUniversalTime().ToString("yyyyMMdd\\THHmmss\\Z", CultureInfo.InvariantCulture), Environment.NewLine);
          sb.AppendFormat("CLASS:{0}{1}", "PUBLIC", Environment.NewLine);
          if (generateAsTentative)
          {
            // Adds the extension property that marks the event's busy status as tentative.
            sb.AppendFormat("X-MICROSOFT-CDO-BUSYSTATUS:TENTATIVE{0}", Environment.NewLine);
          }
          sb.AppendFormat("END:VEVENT{0}", Environment.NewLine);
        }
      }
      return sb.ToString();
    }
    #endregion
  }
}
