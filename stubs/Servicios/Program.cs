// Stand-in for three HTTPS services the watchdog calls, on 127.0.0.1:443 (stubs/setup.sh maps
// their host names here and makes the certificate):
// - the token server auth.monitor.example: issues a random bearer token for the configured
//   client credentials;
// - API 10 api10.monitor.example: answers its availability check for tokens it issued, or 503
//   while the file named by Api10Caida exists;
// - SendinBlue's transactional mail api.sendinblue.com: keeps each accepted message as one JSON
//   line in the file named by Correos.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var config = app.Configuration;
var tokens = new ConcurrentDictionary<string, bool>();
var bloqueoCorreos = new object();

app.MapPost("/oauth2/v2/client_credentials/get_token", (JsonObject cuerpo) =>
{
    foreach (var campo in new[] { "clientId", "clientSecret", "userId", "userPassword" })
    {
        if ((string)cuerpo[campo] != config["Token:" + campo]) return Results.Unauthorized();
    }
    string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tokens[token] = true;
    return Results.Json(new { bearer_token = token });
});

app.MapGet("/servicio/disponibilidad/read", (HttpRequest request) =>
{
    if (File.Exists(config["Api10Caida"])) return Results.StatusCode(503);
    string autorizacion = request.Headers.Authorization.ToString();
    return autorizacion.StartsWith("Bearer ") && tokens.ContainsKey(autorizacion[7..])
        ? Results.Ok(new { disponible = true })
        : Results.Unauthorized();
});

app.MapPost("/v3/smtp/email", (HttpRequest request, JsonObject correo) =>
{
    if (request.Headers["api-key"] != config["SendinBlueKey"]) return Results.Unauthorized();
    if (correo["templateId"] == null || correo["to"] is not JsonArray to || to.Count == 0)
        return Results.BadRequest(new { message = "templateId and to are required" });
    lock (bloqueoCorreos)
    {
        File.AppendAllText(config["Correos"], correo.ToJsonString() + "\n");
    }
    return Results.Json(new { messageId = $"<{Guid.NewGuid()}@api.sendinblue.com>" }, statusCode: 201);
});

app.Run();
