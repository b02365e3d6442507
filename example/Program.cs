// Starts the stand-in iikoFront and loads the plug-in's IFrontPlugin
// class as the front does, through its licence check; the front's log is printed as it is written.
using Resto.Front.Api;

var front = new Front();
// Disposing the plug-in at the end of scope runs its shutdown steps.
using var plugin = front.LoadPlugin(typeof(Plugin.EntryPoint));
