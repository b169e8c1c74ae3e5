// Starts the replacement for the web services: WebServer <port> <ca-pem-file> [data-file].
using System;
using System.IO;
using System.Threading;
using FollowerMonitor.WebServer;

var data = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "sample-data.json");
var server = new WebReplacement(int.Parse(args[0]), args[1], data);
server.Start();
Console.WriteLine($"Web replacement on 127.0.0.1:{args[0]}, CA in {args[1]}, data from {data}");
Thread.Sleep(Timeout.Infinite);
