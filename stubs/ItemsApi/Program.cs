// Stand-in for the items web API that the Shop Bridge web app calls, which is not in this
// repository: the five calls of ItemController, with the items kept in memory while it runs.
using System.Collections.Concurrent;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var items = new ConcurrentDictionary<int, Item>();
var lastId = 0;

app.MapGet("/api/Item", () => items.Values.OrderBy(i => i.Id));
app.MapGet("/api/GetItembyId", (int id) => items.TryGetValue(id, out var item) ? Results.Ok(item) : Results.NotFound());
app.MapPost("/api/CreateNewItem", (Item item) =>
{
    item.Id = Interlocked.Increment(ref lastId);
    return items[item.Id] = item;
});
app.MapPut("/api/UpdateItem", (int id, Item item) =>
{
    if (!items.ContainsKey(id)) return Results.NotFound();
    item.Id = id;
    return Results.Ok(items[id] = item);
});
app.MapDelete("/api/DeleteItem", (int id) => items.TryRemove(id, out _) ? Results.Ok() : Results.NotFound());
app.Run();

class Item
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Description { get; set; }
    public decimal Price { get; set; }
}
