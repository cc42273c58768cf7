using Cyriren.Mdm;
using HeaderSignIn;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddHeaderSignIn();
builder.Services.AddAuthorization();
// Binds the "Mdm" section of the configuration: DataProvider and ConnectionString.
builder.Services.AddMdmServer();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.UseMdmServer();

app.Run();

public partial class Program;
