// Stands in for PlayMaker's FSM asset data (HutongGames.PlayMaker, not rebuilt): the FSM that a prefab's
// PlayMakerFSM holds, read from the prefab file's "fsm" field: {"name", "startState", "globalTransitions":
// [{"event", "to"}], "states": [{"name", "actions": [{"type", "fields": {name: value}}], "transitions": [...]}]}.
// An action field of an Fsm* type takes a value, or "@Name" for the FSM's variable of that name (one
// instance shared by the actions that name it, and the FSM's own variable that code finds by name); a field
// left unset holds an unbound variable, as in PlayMaker.
// The FSM's variables are those its actions name and those of its "variables": [{"type", "name", "value"}].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.StandIn;

namespace HutongGames.PlayMaker
{
	internal static class FsmPrefab
	{
		/// <summary>convert reads a field value of the given type (numbers, strings, objects of the prefab).</summary>
		internal static Fsm Read(JsonElement e, Func<JsonElement, Type, object> convert)
		{
			JsonElement v;
			var fsm = new Fsm();
			if (e.TryGetProperty("name", out v)) fsm.Name = v.GetString();
			if (e.TryGetProperty("startState", out v)) fsm.StartState = v.GetString();
			if (e.TryGetProperty("globalTransitions", out v)) fsm.GlobalTransitions = Transitions(v);
			var shared = new Dictionary<string, NamedVariable>();
			if (e.TryGetProperty("variables", out v))
				foreach (var ve in v.EnumerateArray())
				{
					var type = typeof(NamedVariable).Assembly.GetType("HutongGames.PlayMaker." + ve.GetProperty("type").GetString());
					var named = (NamedVariable)Value(JsonDocument.Parse("\"@" + ve.GetProperty("name").GetString() + "\"").RootElement, type, shared, convert);
					JsonElement value;
					if (ve.TryGetProperty("value", out value))
						type.GetProperty("Value").SetValue(named, convert(value, type.GetProperty("Value").PropertyType));
				}
			var states = new List<FsmState>();
			if (e.TryGetProperty("states", out v))
				foreach (var se in v.EnumerateArray())
				{
					var state = new FsmState(fsm) { Name = se.GetProperty("name").GetString() };
					JsonElement a;
					if (se.TryGetProperty("actions", out a))
						state.Actions = a.EnumerateArray().Select(ae => Action(ae, shared, convert)).Where(x => x != null).ToArray();
					if (se.TryGetProperty("transitions", out a)) state.Transitions = Transitions(a);
					states.Add(state);
				}
			fsm.States = states.ToArray();
			fsm.Variables.FloatVariables = shared.Values.OfType<FsmFloat>().ToArray();
			fsm.Variables.IntVariables = shared.Values.OfType<FsmInt>().ToArray();
			fsm.Variables.BoolVariables = shared.Values.OfType<FsmBool>().ToArray();
			fsm.Variables.StringVariables = shared.Values.OfType<FsmString>().ToArray();
			fsm.Variables.GameObjectVariables = shared.Values.OfType<FsmGameObject>().ToArray();
			fsm.Variables.Vector3Variables = shared.Values.OfType<FsmVector3>().ToArray();
			fsm.Variables.RectVariables = shared.Values.OfType<FsmRect>().ToArray();
			if (fsm.StartState == null && states.Count > 0) fsm.StartState = states[0].Name;
			return fsm;
		}

		static FsmTransition[] Transitions(JsonElement v)
		{
			return v.EnumerateArray().Select(t => new FsmTransition { FsmEvent = new FsmEvent(t.GetProperty("event").GetString()), ToState = t.GetProperty("to").GetString() }).ToArray();
		}

		static FsmStateAction Action(JsonElement ae, Dictionary<string, NamedVariable> shared, Func<JsonElement, Type, object> convert)
		{
			var typeName = ae.GetProperty("type").GetString();
			var type = Engine.FindType(typeName);
			if (type == null || !typeof(FsmStateAction).IsAssignableFrom(type))
			{
				Debug.LogWarning("Fsm prefab: no action " + typeName);
				return null;
			}
			var action = (FsmStateAction)Activator.CreateInstance(type, true);
			JsonElement fe;
			if (ae.TryGetProperty("fields", out fe))
				foreach (var p in fe.EnumerateObject())
				{
					var f = type.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f == null) { Debug.LogWarning("Fsm prefab: " + typeName + " has no field " + p.Name); continue; }
					f.SetValue(action, Value(p.Value, f.FieldType, shared, convert));
				}
			for (var t = type; t != typeof(FsmStateAction); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
					if (typeof(NamedVariable).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(action) == null)
						f.SetValue(action, Activator.CreateInstance(f.FieldType));
			return action;
		}

		static object Value(JsonElement v, Type type, Dictionary<string, NamedVariable> shared, Func<JsonElement, Type, object> convert)
		{
			if (!typeof(NamedVariable).IsAssignableFrom(type)) return convert(v, type);
			var s = v.ValueKind == JsonValueKind.String ? v.GetString() : null;
			if (s != null && s.StartsWith("@"))
			{
				NamedVariable named;
				if (!shared.TryGetValue(s.Substring(1), out named))
				{
					named = (NamedVariable)Activator.CreateInstance(type);
					named.Name = s.Substring(1);
					named.UseVariable = true;
					shared[named.Name] = named;
				}
				return named;
			}
			var variable = (NamedVariable)Activator.CreateInstance(type);
			var valueProperty = type.GetProperty("Value");
			if (valueProperty != null) valueProperty.SetValue(variable, convert(v, valueProperty.PropertyType));
			return variable;
		}
	}
}
