/*
 * Builds the reader host, wires note handling onto its state, then runs it until stopped.
 */
using Microsoft.Extensions.Hosting;
using Reader;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddReader();
using var host = builder.Build();
host.Services.HandleEvents();
await host.RunAsync();
