// The phone stand-in's launcher: Android's part only. It starts the app in the Ixnovik.Droid assembly (its
// [Application], then its MainLauncher activity) and shows the screen, reading commands from standard input.
using System;
using System.Reflection;
using PhoneStandIn;

var screenOutput = Console.Out;
var screen = await Phone.Start(Assembly.Load("Ixnovik.Droid"));
await screen.RunConsole(Console.In, screenOutput);
