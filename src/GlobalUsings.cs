// The game calls Utils and its extensions from files that do not import its namespace: one import for all.
global using Assets.Plugins.Common;
