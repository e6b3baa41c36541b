/*
 * Finds a professional's open time slots, groups them by calendar day, and records an appointment
 * against a chosen slot. A slot counts as open while no appointment references its id, so a
 * booking made through BookAppointments_new removes that slot from later calendar results. Each
 * method opens and disposes its own PetDataContext. The classes after PetService carry the
 * results: days with their slots, a professional row with its calendar, and a booking outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Finds a professional's free times and books them.
/// </summary>
public class PetService
{
    /// <summary>
    /// One day a date from start's date up to end, each with the professional's times on it that no appointment has taken.
    /// </summary>
    public ProfessionalDay[] GetProfessionalCalendarAvailable(int professionalId, DateTime start, DateTime end)
    {
        using (PetDataContext dataContext = new PetDataContext())
        {
            // start.Date drops the time, so earlier slots on start's own day are still included,
            // while end is used as given and is exclusive.
            DateTime first = start.Date;
            AvailableTimeInfo[] times = dataContext.AvailableTimes
                .Where(t => t.professionalid == professionalId && t.start >= first && t.start < end
                    && !dataContext.Appointments.Any(a => a.availabletimeid == t.id))
                .OrderBy(t => t.start)
                .Select(t => new AvailableTimeInfo { id = t.id, start = t.start, finish = t.finish })
                .ToArray();

            List<ProfessionalDay> days = new List<ProfessionalDay>();
            // Every day gets an entry, even with no free slots, so the count depends only on the
            // dates. For example, start 10 Mar 14:00 and end 17 Mar 00:00 give seven days, 10 to
            // 16. If end is not after first, the result is empty.
            for (DateTime day = first; day < end; day = day.AddDays(1))
                days.Add(new ProfessionalDay { date = day, AvailableTimes = times.Where(t => t.start.Date == day).ToArray() });
            return days.ToArray();
        }
    }

    public BookingResult BookAppointments_new(int availableTimeId, int userId, int[] reasonIds, string petType,
        string specialInstructions, string petName, string petWeight, string petGender, string breed,
        string temperament, DateTime? dob, bool newClient)
    {
        using (PetDataContext dataContext = new PetDataContext())
        {
            AvailableTime time = dataContext.AvailableTimes.FirstOrDefault(t => t.id == availableTimeId);
            // A missing slot or one that already has an appointment returns a message instead of
            // inserting a second booking.
            if (time == null || dataContext.Appointments.Any(a => a.availabletimeid == availableTimeId))
                return new BookingResult { success = false, errormsg = "Sorry, this time is no longer available." };

            // professionalid comes from the slot, not the caller. The reasons are stored as one
            // comma-joined string, so {2,5} becomes "2,5".
            dataContext.Appointments.InsertOnSubmit(new Appointment
            {
                availabletimeid = availableTimeId,
                professionalid = time.professionalid,
                userid = userId,
                reasonids = string.Join(",", reasonIds),
                pettype = petType,
                specialinstructions = specialInstructions,
                petname = petName,
                petweight = petWeight,
                petgender = petGender,
                breed = breed,
                temperament = temperament,
                dob = dob,
                newclient = newClient
            });
            // Nothing is saved before SubmitChanges, and success is returned only if it does not
            // throw.
            dataContext.SubmitChanges();
            return new BookingResult { success = true };
        }
    }
}

public class ProfessionalDay
{
    public DateTime date { get; set; }
    /// <summary>
    /// These slots keep the query's order by start time.
    /// </summary>
    public AvailableTimeInfo[] AvailableTimes { get; set; }
}

public class AvailableTimeInfo
{
    public int id { get; set; }
    public DateTime start { get; set; }
    public DateTime finish { get; set; }
}

public class ResultItem
{
    public int id;
    public string name;
    public string firstname;
    public string lastname;
    public string address1;
    public string address2;
    public byte[] image;
    public ProfessionalDay[] calendar;
}

public class BookingResult
{
    public bool success;
    public string errormsg;
}
