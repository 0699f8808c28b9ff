// Stands in for the app's backend (booths, vote totals, realtime votes over a WebSocket) and for the
// directions service (maps.googleapis.com). Votes are kept in memory, seeded from points.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class PollServer
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    class Client { public WebSocket socket; public string pointId; public SemaphoreSlim sendGate = new SemaphoreSlim(1, 1); }

    /// <summary>Builds and starts the server on url (not blocking) and returns it; each start has fresh totals.</summary>
    public static WebApplication Start(string url = "http://127.0.0.1:80")
    {
        JsonArray booths = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "points.json")))["points"].AsArray();
        var totals = new Dictionary<int, int>();
        foreach (JsonNode booth in booths)
            foreach (JsonNode target in booth["targets"].AsArray())
                foreach (JsonNode interaction in target["interactions"].AsArray())
                {
                    totals[(int)interaction["id"]] = (int)interaction["total"];
                    interaction.AsObject().Remove("total");
                }
        var clients = new List<Client>();

        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        WebApplication app = builder.Build();
        app.UseWebSockets();

        app.MapGet("/hdar/apps/5/points/{lng}/{lat}/", (string lng, string lat, HttpRequest request) =>
        {
            double x, y, d;
            if (!TryDouble(lng, out x) || !TryDouble(lat, out y) || !TryDouble(request.Query["d"], out d))
                return Results.BadRequest();
            var results = new JsonArray();
            foreach (JsonNode booth in booths)
                if (Distance(y, x, (double)booth["location"]["y"], (double)booth["location"]["x"]) <= d)
                    results.Add(booth.DeepClone());
            return Json(new JsonObject { ["results"] = results });
        });

        app.MapPost("/hdar/points/stats/", async (HttpRequest request) =>
        {
            string body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
            JsonArray ids = (TryParse(body) as JsonObject)?["interaction_id"] as JsonArray;
            if (ids == null)
                return Results.BadRequest();
            var results = new JsonArray();
            lock (totals)
                foreach (JsonNode node in ids)
                {
                    int id;
                    if (TryInt(node, out id) && totals.ContainsKey(id))
                        results.Add(new JsonObject { ["interaction"] = id, ["sum_total"] = totals[id] });
                }
            return Json(new JsonObject { ["results"] = results });
        });

        app.Map("/realtime/clients/universal_event/{pointId}", async (string pointId, HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
            var client = new Client { socket = await context.WebSockets.AcceptWebSocketAsync(), pointId = pointId };
            lock (clients)
                clients.Add(client);
            try
            {
                string text;
                while ((text = await Receive(client.socket)) != null)
                {
                    JsonObject message = TryParse(text) as JsonObject;
                    int value;
                    if (message == null || message["action"]?.ToString() != "interaction.update"
                        || !(message["interaction_id"] is JsonArray ids) || !TryInt(message["value"], out value))
                        continue;
                    var values = new JsonObject();
                    lock (totals)
                        foreach (JsonNode node in ids)
                        {
                            int id;
                            if (TryInt(node, out id) && totals.ContainsKey(id))
                                values[id.ToString(Inv)] = new JsonArray(totals[id] += value);
                        }
                    if (values.Count == 0)
                        continue;
                    byte[] update = Encoding.UTF8.GetBytes(new JsonObject { ["action"] = "stat.update", ["values"] = values }.ToJsonString());
                    Client[] targets;
                    lock (clients)
                        targets = clients.FindAll(c => c.pointId == pointId).ToArray();
                    foreach (Client target in targets)
                        await Send(target, update);
                }
                if (client.socket.State == WebSocketState.CloseReceived)
                    await client.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (Exception) { } // the client went away without a close handshake
            finally
            {
                lock (clients)
                    clients.Remove(client);
                client.socket.Dispose();
            }
        });

        // No key parameter is read or required, whereas the directions service answers a request
        // without a valid key with REQUEST_DENIED.
        app.MapGet("/maps/api/directions/json", (HttpRequest request) =>
        {
            // Origin and destination must be "lat,lng" pairs with latitude within 90 and longitude
            // within 180; an address or place ID, which the service would look up, gets
            // INVALID_REQUEST here.
            double[] origin = LatLng(request.Query["origin"]), destination = LatLng(request.Query["destination"]);
            if (origin == null || destination == null)
                return Json(new JsonObject { ["status"] = "INVALID_REQUEST", ["routes"] = new JsonArray() });
            var stops = new List<double[]> { origin };
            // Entries that are not lat,lng pairs are skipped without error, including an
            // "optimize:true" entry, so the stops always keep the order given instead of being
            // reordered as the service would.
            foreach (string waypoint in ((string)request.Query["waypoints"] ?? "").Split('|'))
            {
                double[] stop = LatLng(waypoint);
                if (stop != null)
                    stops.Add(stop);
            }
            stops.Add(destination);
            var legs = new JsonArray();
            for (int i = 0; i + 1 < stops.Count; i++)
            {
                // The leg's start, then its end as the difference from the start, in 1e-5 degrees.
                int lat0 = E5(stops[i][0]), lng0 = E5(stops[i][1]), lat1 = E5(stops[i + 1][0]), lng1 = E5(stops[i + 1][1]);
                var points = new StringBuilder();
                foreach (int delta in new[] { lat0, lng0, lat1 - lat0, lng1 - lng0 })
                    Encode(points, delta);
                // Each leg is one straight step from stop to stop, with the start coordinates as
                // its start_address; the service's legs follow roads through many steps with
                // geocoded addresses, distance and duration, and its routes also carry an overview
                // polyline and bounds, none of which appear here.
                legs.Add(new JsonObject
                {
                    ["start_address"] = stops[i][0].ToString(Inv) + "," + stops[i][1].ToString(Inv),
                    ["steps"] = new JsonArray(new JsonObject { ["polyline"] = new JsonObject { ["points"] = points.ToString() } })
                });
            }
            return Json(new JsonObject { ["status"] = "OK", ["routes"] = new JsonArray(new JsonObject { ["legs"] = legs }) });
        });

        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    static void Main()
    {
        WebApplication app = Start();
        Console.WriteLine("Server stand-in listening on http://127.0.0.1:80");
        app.WaitForShutdown();
    }

    static IResult Json(JsonNode node) { return Results.Text(node.ToJsonString(), "application/json", Encoding.UTF8); }

    static JsonNode TryParse(string text)
    {
        try { return JsonNode.Parse(text); } catch (Exception) { return null; }
    }

    static bool TryDouble(string text, out double value)
    {
        return double.TryParse(text, NumberStyles.Float, Inv, out value) && !double.IsNaN(value) && !double.IsInfinity(value);
    }

    static bool TryInt(JsonNode node, out int value)
    {
        value = 0;
        JsonValue v = node as JsonValue;
        string s;
        return v != null && (v.TryGetValue<int>(out value) || v.TryGetValue<string>(out s) && int.TryParse(s, NumberStyles.Integer, Inv, out value));
    }

    // "lat,lng" -> {lat, lng}, or null when unreadable.
    static double[] LatLng(string text)
    {
        string[] parts = (text ?? "").Split(',');
        double lat, lng;
        if (parts.Length != 2 || !TryDouble(parts[0].Trim(), out lat) || !TryDouble(parts[1].Trim(), out lng)
            || Math.Abs(lat) > 90 || Math.Abs(lng) > 180)
            return null;
        return new[] { lat, lng };
    }

    // Great-circle distance in km.
    static double Distance(double lat1, double lng1, double lat2, double lng2)
    {
        double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
        double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
        return 2 * 6371.0 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
    }

    static int E5(double degrees) { return (int)Math.Round(degrees * 1e5); }

    // One value of the encoded polyline format: zig-zag, then 5-bit chunks (low first) plus 63.
    static void Encode(StringBuilder sb, int delta)
    {
        uint v = (uint)(delta < 0 ? ~(delta << 1) : delta << 1);
        while (v >= 0x20)
        {
            sb.Append((char)((0x20 | (v & 0x1f)) + 63));
            v >>= 5;
        }
        sb.Append((char)(v + 63));
    }

    static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[4096];
        var data = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            if (result.MessageType == WebSocketMessageType.Close)
                return null;
            data.Write(buffer, 0, result.Count);
            if (result.EndOfMessage)
            {
                if (result.MessageType == WebSocketMessageType.Text)
                    return Encoding.UTF8.GetString(data.ToArray());
                data.SetLength(0);
            }
        }
    }

    static async Task Send(Client client, byte[] message)
    {
        await client.sendGate.WaitAsync();
        try { await client.socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, CancellationToken.None); }
        catch (Exception) { } // that client is gone; its own loop cleans up
        finally { client.sendGate.Release(); }
    }
}
