/*
 * Maps the site's tables to LINQ to SQL entity classes. It builds and opens the ADO.NET connection
 * itself from the configured provider name, so any registered provider can serve the queries. The
 * public constructor runs Open before the base DataContext is built and keeps the connection so
 * that Dispose can close it, which is why callers wrap each context in a using block. Every table
 * property is GetTable for its entity. The EntityRef associations load the related row by its
 * foreign-key column when they are first read, so they must be read before the context is
 * disposed.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

/// <summary>
/// The site's database, opened through the provider that the PetConnectionString entry of web.config names.
/// </summary>
public class PetDataContext : DataContext
{
    /// <summary>
    /// This is the same object the base DataContext was given; only Dispose reads it.
    /// </summary>
    private readonly DbConnection connection;

    /// <summary>
    /// Chaining through Open makes the connection exist before base(connection) runs. A constructor
    /// body would run too late for this.
    /// </summary>
    public PetDataContext()
        : this(Open())
    {
    }

    private PetDataContext(DbConnection connection)
        : base(connection)
    {
        this.connection = connection;
    }

    private static DbConnection Open()
    {
        // A missing PetConnectionString entry gives null here, and the next line then throws.
        ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["PetConnectionString"];
        DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
        connection.ConnectionString = settings.ConnectionString;
        // The connection is opened before DataContext sees it. It then stays open for the
        // context's whole life rather than being opened and closed around each query.
        connection.Open();
        return connection;
    }

    /// <summary>Closes the connection that Open gave this context; a DataContext leaves a connection it was handed open.</summary>
    protected override void Dispose(bool disposing)
    {
        // The connection is only touched on explicit disposal. During finalization (disposing
        // false), other managed objects must not be used.
        if (disposing)
            connection.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// GetTable returns the context's own Table for the type, so repeated reads of a property share
    /// one table and its change tracking.
    /// </summary>
    public Table<VisitReason> VisitReasons { get { return GetTable<VisitReason>(); } }
    public Table<PetType> PetTypes { get { return GetTable<PetType>(); } }
    public Table<Breed> Breeds { get { return GetTable<Breed>(); } }
    public Table<Pet> Pets { get { return GetTable<Pet>(); } }
    public Table<Account> Accounts { get { return GetTable<Account>(); } }
    public Table<Professional> Professionals { get { return GetTable<Professional>(); } }
    public Table<AvailableTime> AvailableTimes { get { return GetTable<AvailableTime>(); } }
    public Table<Appointment> Appointments { get { return GetTable<Appointment>(); } }
    public Table<ProfessionalReview> ProfessionalReviews { get { return GetTable<ProfessionalReview>(); } }
}

[Table(Name = "VisitReasons")]
public class VisitReason
{
    /// <summary>
    /// IsDbGenerated: the database assigns id on insert and SubmitChanges copies it back into the
    /// object. LoginRegister relies on this before it calls LogOn.
    /// </summary>
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public string name { get; set; }
}

[Table(Name = "PetTypes")]
public class PetType
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public string name { get; set; }
}

[Table(Name = "Breeds")]
public class Breed
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public string name { get; set; }
}

[Table(Name = "Pets")]
public class Pet
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public int userid { get; set; }
    [Column] public string petname { get; set; }
    [Column] public int pettypeid { get; set; }
    [Column] public string gender { get; set; }
    [Column] public int breedid { get; set; }
    [Column] public decimal weight { get; set; }
    /// <summary>
    /// Nullable, so a pet saved without a birth date is stored as NULL.
    /// </summary>
    [Column] public DateTime? dob { get; set; }
}

[Table(Name = "Accounts")]
public class Account
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    /// <summary>
    /// ProfessionalsPage shows this name as a professional's heading, for example "Happy Paws"
    /// before "(Anna Smith)". Registration leaves it unset.
    /// </summary>
    [Column] public string name { get; set; }
    [Column] public string firstname { get; set; }
    [Column] public string lastname { get; set; }
    [Column] public string email { get; set; }
    [Column] public string phone { get; set; }
    /// <summary>
    /// Holds the "salt:hash" string built by LoginRegister's Hash, never the typed password.
    /// </summary>
    [Column] public string password { get; set; }
    [Column] public string address1 { get; set; }
    [Column] public string address2 { get; set; }
    /// <summary>
    /// Nullable column. Registration always stores true.
    /// </summary>
    [Column] public bool? notifyemail { get; set; }
}

[Table(Name = "Professionals")]
public class Professional
{
    /// <summary>
    /// Filled on the first read of Account with the account whose id equals accountid.
    /// ProfessionalsPage reads it inside its using block.
    /// </summary>
    private EntityRef<Account> _Account;

    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public int accountid { get; set; }
    [Column] public string firstname { get; set; }
    [Column] public string lastname { get; set; }
    [Column] public bool? notifyemail { get; set; }
    [Column] public byte[] image { get; set; }

    /// <summary>
    /// With no OtherKey given, accountid is matched against Account's primary key.
    /// </summary>
    [Association(Storage = "_Account", ThisKey = "accountid", IsForeignKey = true)]
    public Account Account { get { return _Account.Entity; } set { _Account.Entity = value; } }
}

[Table(Name = "AvailableTimes")]
public class AvailableTime
{
    private EntityRef<Professional> _Professional;

    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public int professionalid { get; set; }
    [Column] public DateTime start { get; set; }
    [Column] public DateTime finish { get; set; }

    [Association(Storage = "_Professional", ThisKey = "professionalid", IsForeignKey = true)]
    public Professional Professional { get { return _Professional.Entity; } set { _Professional.Entity = value; } }
}

[Table(Name = "Appointments")]
public class Appointment
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public int professionalid { get; set; }
    [Column] public int availabletimeid { get; set; }
    [Column] public int userid { get; set; }
    [Column] public string reasonids { get; set; }
    [Column] public string pettype { get; set; }
    [Column] public string specialinstructions { get; set; }
    [Column] public string petname { get; set; }
    /// <summary>
    /// Kept as text here, while Pet.weight is a decimal.
    /// </summary>
    [Column] public string petweight { get; set; }
    [Column] public string petgender { get; set; }
    [Column] public string breed { get; set; }
    [Column] public string temperament { get; set; }
    [Column] public DateTime? dob { get; set; }
    [Column] public bool newclient { get; set; }
}

[Table(Name = "ProfessionalReviews")]
public class ProfessionalReview
{
    private EntityRef<Appointment> _Appointment;

    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id { get; set; }
    [Column] public int appointmentid { get; set; }
    /// <summary>
    /// Nullable: a review may leave either rating empty.
    /// </summary>
    [Column] public int? RatingRecommend { get; set; }
    [Column] public int? RatingWaitTime { get; set; }

    [Association(Storage = "_Appointment", ThisKey = "appointmentid", IsForeignKey = true)]
    public Appointment Appointment { get { return _Appointment.Entity; } set { _Appointment.Entity = value; } }
}
