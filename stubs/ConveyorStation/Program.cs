// Stand-in for the conveyor station device: listens on 127.0.0.1, port 9999 or the one given, until Ctrl+C.
using System;
using System.Threading;

using var station = new ConveyorStation.Station(args.Length > 0 ? int.Parse(args[0]) : 9999);
Console.WriteLine($"Conveyor station listening on {station.EndPoint}");
Thread.Sleep(Timeout.Infinite);
