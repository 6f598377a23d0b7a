// Stand-in for the shop's web service, which can't be had here: answers the app's form POSTs to
// /app/<name>.php from data.json and the users, carts and orders it keeps in memory for the run, and
// serves the files the data names under /uploads/ as blank placeholders.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using SelnoNia.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var shop = new Shop(JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject());

app.MapPost("/app/{name}.php", async (string name, HttpRequest request) =>
{
    var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
    string reply = shop.Answer(name + ".php", field => form[field].ToString());
    return reply == null ? Results.NotFound() : Results.Text(reply, reply.StartsWith("{") || reply.StartsWith("[") ? "application/json" : "text/plain");
});

app.MapGet("/uploads/{**path}", (string path) =>
    shop.Uploads.Contains(path) ? Results.Bytes(Shop.Placeholder(path), Shop.ContentType(path)) : Results.NotFound());

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
app.Run();
