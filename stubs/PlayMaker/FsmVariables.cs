// Stands in for PlayMaker's FSM variables (HutongGames.PlayMaker, not rebuilt): FsmFloat, FsmInt,
// FsmBool, FsmString, FsmGameObject, FsmObject, FsmVector3, FsmQuaternion, FsmRect hold a value; an
// FSM's named ones are in its FsmVariables, found by name (GetFsmFloat(name) ...; an unknown name
// gets a fresh unbound variable, as in PlayMaker). FsmAnimationCurve and FsmOwnerDefault are action fields.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class NamedVariable
	{
		public string Name { get; set; }
		public bool UseVariable { get; set; }

		internal NamedVariable Copy(Dictionary<NamedVariable, NamedVariable> map)
		{
			NamedVariable copy;
			if (!map.TryGetValue(this, out copy))
			{
				copy = (NamedVariable)MemberwiseClone();
				map[this] = copy;
			}
			return copy;
		}
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }
		public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; }
		public FsmString() { Value = ""; }
		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
	}

	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value { get; set; }
	}

	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value { get; set; }
	}

	public class FsmQuaternion : NamedVariable
	{
		public Quaternion Value { get; set; }
	}

	public class FsmRect : NamedVariable
	{
		public Rect Value { get; set; }
	}

	public class FsmAnimationCurve
	{
		public AnimationCurve curve = new AnimationCurve();
	}

	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; }
	}

	/// <summary>
	/// This stub's FsmVariables keeps only float, int, bool, string, game object, Vector3 and rect
	/// arrays, unlike PlayMaker's, which also keeps object and quaternion variables among others;
	/// so an FsmObject or FsmQuaternion is not copied with the FSM's variables and cannot be found
	/// by name.
	/// </summary>
	public class FsmVariables
	{
		public FsmFloat[] FloatVariables { get; set; }
		public FsmInt[] IntVariables { get; set; }
		public FsmBool[] BoolVariables { get; set; }
		public FsmString[] StringVariables { get; set; }
		public FsmGameObject[] GameObjectVariables { get; set; }
		public FsmVector3[] Vector3Variables { get; set; }
		public FsmRect[] RectVariables { get; set; }

		public FsmVariables()
		{
			FloatVariables = new FsmFloat[0];
			IntVariables = new FsmInt[0];
			BoolVariables = new FsmBool[0];
			StringVariables = new FsmString[0];
			GameObjectVariables = new FsmGameObject[0];
			Vector3Variables = new FsmVector3[0];
			RectVariables = new FsmRect[0];
		}

		internal FsmVariables Copy(Dictionary<NamedVariable, NamedVariable> map)
		{
			return new FsmVariables
			{
				FloatVariables = Copy(FloatVariables, map),
				IntVariables = Copy(IntVariables, map),
				BoolVariables = Copy(BoolVariables, map),
				StringVariables = Copy(StringVariables, map),
				GameObjectVariables = Copy(GameObjectVariables, map),
				Vector3Variables = Copy(Vector3Variables, map),
				RectVariables = Copy(RectVariables, map),
			};
		}

		static T[] Copy<T>(T[] variables, Dictionary<NamedVariable, NamedVariable> map) where T : NamedVariable
		{
			return Array.ConvertAll(variables, v => (T)v.Copy(map));
		}

		static T Get<T>(T[] variables, string name) where T : NamedVariable, new()
		{
			foreach (var v in variables)
				if (v.Name == name)
					return v;
			return new T { Name = name };
		}

		public FsmFloat GetFsmFloat(string name) { return Get(FloatVariables, name); }
		public FsmInt GetFsmInt(string name) { return Get(IntVariables, name); }
		public FsmBool GetFsmBool(string name) { return Get(BoolVariables, name); }
		public FsmString GetFsmString(string name) { return Get(StringVariables, name); }
		public FsmGameObject GetFsmGameObject(string name) { return Get(GameObjectVariables, name); }
		public FsmVector3 GetFsmVector3(string name) { return Get(Vector3Variables, name); }
		public FsmRect GetFsmRect(string name) { return Get(RectVariables, name); }
	}
}
