// Stand-in for the writer service, not the real one: serves the events of events.json on GET /events,
// those with id >= idGTE in id order, at most Writer:PageSize at a time, to a caller that bears
// Writer:Secret.
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var secret = app.Configuration["Writer:Secret"];
var pageSize = app.Configuration.GetValue<int>("Writer:PageSize");
var events = JsonNode.Parse(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "events.json")))!
    .AsArray().OrderBy(e => (long)e!["id"]!).ToArray();

app.MapGet("/events", (HttpRequest request, long idGTE) =>
    request.Headers.Authorization != $"Bearer {secret}"
        ? Results.Unauthorized()
        : Results.Json(events.Where(e => (long)e!["id"]! >= idGTE).Take(pageSize)));

app.Run();
