// Stand-in for the app's server: starts it on 127.0.0.1:7777 (or --urls / ASPNETCORE_URLS).
using System;
using Microsoft.Extensions.Hosting;
using SelsatixServer;

var app = ServerApp.Create(args);
app.Start();
Console.WriteLine($"SelsatixServer listening on {string.Join(", ", app.Urls)}");
app.WaitForShutdown();
