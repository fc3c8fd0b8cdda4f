// Runs the local stand-in for the outside HTTP services (Stripe API, Paymob, Meta WhatsApp Graph API, Google sign-in,
// the medication catalog CSV) as a program: `dotnet run` listens on http://localhost:5090 and posts
// its signed callbacks to OutsideServices:CallbackBaseUrl (outsideservices.json); its SMTP sink listens on
// OutsideServices:SmtpPort (2525) and lists the mails on /mail.
using ValmeRex.OutsideServices;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddJsonFile("outsideservices.json", optional: true).AddEnvironmentVariables().AddCommandLine(args);
builder.WebHost.UseUrls(builder.Configuration["Urls"] ?? "http://localhost:5090");
var options = builder.Configuration.GetSection(OutsideServicesOptions.SectionName).Get<OutsideServicesOptions>() ?? new OutsideServicesOptions();

var app = builder.Build();
new OutsideServicesApp(options).Map(app);
app.Run();
