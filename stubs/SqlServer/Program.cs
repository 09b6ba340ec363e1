// Stand-in for SQL Server, used because SQL Server cannot be had here.
// A TDS 7.4 listener on 127.0.0.1 that hands every statement to PostgreSQL (see Session.cs).
//   MERCURY_SQL_PORT       port to listen on (default 1433)
//   MERCURY_PG_CONNECTION  Npgsql connection string (default Host=127.0.0.1;Port=5432;Username=postgres;Database=mercury)
using System.Net;
using System.Net.Sockets;
using System.Text;
using SqlServerStandIn;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
string portSetting = Environment.GetEnvironmentVariable("MERCURY_SQL_PORT");
int port = string.IsNullOrWhiteSpace(portSetting) ? 1433 : int.Parse(portSetting);
string pgConnection = Environment.GetEnvironmentVariable("MERCURY_PG_CONNECTION");
if (string.IsNullOrWhiteSpace(pgConnection)) pgConnection = "Host=127.0.0.1;Port=5432;Username=postgres;Database=mercury";

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, forwarding to PostgreSQL");
while (true)
{
    var client = listener.AcceptTcpClient();
    client.NoDelay = true;
    new Thread(() => new Session(client, pgConnection).Run()) { IsBackground = true }.Start();
}
