// The game calls Utils and its extensions from files that do not import its namespace: one import for all.
global using Assets.Plugins.Common;
// The model calls TimeEvents.Main (the timer factory) from namespaces outside Assets.Plugins: one alias for all.
global using TimeEvents = Assets.Plugins.TimeEvents;
