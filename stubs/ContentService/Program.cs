// Stand-in for the ZalsaLin content service (mb3/servicedescriptions.asmx), which cannot be reached
// here: a small SOAP service on SoapCore that answers the four operations the agent calls from a
// plain XML data file, data.xml in its content root or the file given as --DataFile.
using System.ServiceModel;
using System.Xml.Linq;
using System.Xml.Serialization;
using SoapCore;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSoapCore();
builder.Services.AddSingleton(new ContentService(builder.Configuration["DataFile"] ?? Path.Combine(builder.Environment.ContentRootPath, "data.xml")));
var app = builder.Build();
((IApplicationBuilder)app).UseSoapEndpoint<ContentService>("/mb3/servicedescriptions.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer);
app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:8089");

[ServiceContract(Namespace = "http://tempuri.org/")]
public class ContentService(string dataFile)
{
    // When each program last fetched its content: the data file's write time at that fetch.
    readonly Dictionary<string, DateTime> fetched = new();

    XElement Data() => XElement.Load(dataFile);

    static string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";

    static XElement Account(XElement data, string programId) =>
        data.Elements("account").FirstOrDefault(a => !string.IsNullOrEmpty(programId) && Attr(a, "programId") == programId);

    static double PollInterval(XElement data) => (double)data.Attribute("pollInterval");

    static ContentItem[] Items(XElement data, string name) =>
        data.Elements(name).Select(e => new ContentItem { ContentURL = Attr(e, "url"), ContentDuration = (int?)e.Attribute("duration") ?? 0 }).ToArray();

    [OperationContract]
    public bool AuthenticateUser(string userName, string password, string progId)
    {
        XElement account = Account(Data(), progId);
        return account != null && (string.IsNullOrEmpty(userName) || (Attr(account, "email") == userName && Attr(account, "password") == password));
    }

    [OperationContract]
    public string GetProgramID(string userName, string Password, string MACAddress) =>
        Data().Elements("account").Where(a => Attr(a, "email") == userName && Attr(a, "password") == Password)
            .Select(a => Attr(a, "programId")).FirstOrDefault() ?? "";

    [OperationContract]
    public ServiceData CheckUpdateContent(string ProgramId)
    {
        DateTime changed = File.GetLastWriteTimeUtc(dataFile);
        XElement data = Data();
        if (Account(data, ProgramId) == null)
            return null;
        lock (fetched)
            fetched[ProgramId] = changed;
        return new ServiceData { ServiceId = ProgramId, NextServiceCheck = PollInterval(data), AdContent = Items(data, "sponsored"), ServiceContent = Items(data, "service") };
    }

    [OperationContract]
    public ServiceUpdate isContentUpdated(string programId)
    {
        bool updated;
        lock (fetched)
            updated = !fetched.TryGetValue(programId ?? "", out DateTime at) || File.GetLastWriteTimeUtc(dataFile) != at;
        return new ServiceUpdate { Updated = updated, NextCheck = PollInterval(Data()) };
    }
}

[XmlType(Namespace = "http://tempuri.org/")]
public class ServiceData
{
    public string ServiceId;
    public string ServiceLocation;
    public double NextServiceCheck;
    [XmlArrayItem(IsNullable = false)]
    public ContentItem[] AdContent;
    [XmlArrayItem(IsNullable = false)]
    public ContentItem[] ServiceContent;
}

[XmlType(Namespace = "http://tempuri.org/")]
public class ContentItem
{
    public string ContentURL;
    public int ContentDuration;
}

[XmlType(Namespace = "http://tempuri.org/")]
public class ServiceUpdate
{
    public bool Updated;
    public double NextCheck;
}
