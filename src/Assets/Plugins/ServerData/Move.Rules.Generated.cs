/*
 * Builds a move-rule entry from a JSON-style dictionary: a title, two flags and a list of rule
 * objects read from the "meta" section. The dictionary constructor reads the scalar fields through
 * JsonUtils.GetValues and passes the "meta" dictionary to CreateMeta. CreateMeta walks the entries
 * under "rules" and picks a nested class for each one by its "choice" string. Each nested rule
 * object holds the same Storage reference as its owning MoveRules and keeps its integer settings
 * in IntEx wrappers exposed through read-only properties. The other constructors copy an existing
 * entry or take explicit values, and IsAllLinksValid passes the built Meta list to GeneratorUtils
 * for checking.
 */
using Assets.Plugins.Common;
using System;
using System.Collections.Generic;
using Object = System.Object;

namespace ServerData
{
	/// <summary>
	/// One move-rule entry, identified by the id handed to ServerDataEntry. All fields are
	/// readonly, so none can be reassigned after construction. The Meta list itself is an ordinary
	/// List, though, so anyone holding it can still change its contents.
	/// </summary>
	public class MoveRules : ServerDataEntry
	{
		/// <summary>
		/// Read from the "dieAfterAttack" key, and Guardian from "guardian". Both pass false as the
		/// fallback to the value reader.
		/// </summary>
		internal readonly Boolean DieAfterAttack;
		internal readonly Boolean Guardian;
		/// <summary>
		/// This same reference is passed into every nested rule object that CreateMeta builds, so
		/// the entry and its rules share one Storage.
		/// </summary>
		internal readonly Storage Storage;
		internal readonly String Title;
		
		/// <summary>
		/// Holds the nested rule objects typed as Object, in any mix of the 21 classes below, so
		/// callers must type-test each element. Every constructor assigns this field, so the list
		/// created by this initializer never outlives construction.
		/// </summary>
		internal readonly List<Object> Meta = new List<Object>();
		
		
		/// <summary>
		/// Copies another entry field by field. Storage and the Meta list are reference
		/// assignments, so both entries share one Meta list and one Storage instance. Adding to or
		/// removing from the list through either entry shows up in the other.
		/// </summary>
		internal MoveRules(MoveRules other) :
			base(other.Id)
		{
			this.Storage = other.Storage;
Title = other.Title;
Meta = other.Meta;
DieAfterAttack = other.DieAfterAttack;
Guardian = other.Guardian;
		}
			
		/// <summary>
		/// Parses an entry from a decoded JSON object. Storage must be assigned before CreateMeta
		/// runs, because CreateMeta hands this.Storage to each rule it constructs.
		/// </summary>
		internal MoveRules(Int32 id, Storage storage, Dictionary<String, Object> hash) :
			base(id)
		{
			this.Storage = storage;
			// Wraps the hash in a reader whose Get overloads fill the readonly fields through out
			// parameters, which is allowed here because the code is inside a constructor.
			var values = new JsonUtils.GetValues(null, hash);
			// String.Empty is passed as the fallback for "title", unlike "meta" below, which is
			// read with no fallback.
			values.Get(out Title, "title", String.Empty);
			Dictionary<String, Object> Meta_ = null;
			// The raw "meta" object is read into a local first so that CreateMeta can turn it into
			// the typed list assigned to Meta.
			values.Get(out Meta_, "meta");
			// Runs after Storage is set and before the two flags are read. CreateMeta needs only
			// Storage, so moving the flag reads earlier would not change the result.
			Meta = CreateMeta(Meta_);
			values.Get(out DieAfterAttack, "dieAfterAttack", false);
			values.Get(out Guardian, "guardian", false);
		}
		
		/// <summary>
		/// Builds an entry from values already in hand. Note the parameter order: storage comes
		/// before id here, while the dictionary constructor takes id first. The given list is
		/// stored as is, not copied, so the caller and this entry share it.
		/// </summary>
		internal MoveRules(
			Storage storage,
			Int32 id,
			String Title_,
			List<Object> Meta_,
			Boolean DieAfterAttack_,
			Boolean Guardian_) :
			base(id)
		{
			this.Storage = storage;
			Title = Title_;
			Meta = Meta_;
			DieAfterAttack = DieAfterAttack_;
			Guardian = Guardian_;
		}

		/// <summary>
		/// Produces a one-line debug description, formatting each field through Utils.ToString, so
		/// the list is rendered however that helper renders lists. Id and Storage are not included.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Title={0}, Meta={1}, DieAfterAttack={2}, Guardian={3}", Utils.ToString(Title), Utils.ToString(Meta), Utils.ToString(DieAfterAttack), Utils.ToString(Guardian));
		}
		/// <summary>
		/// Only the Meta list is checked. Title and the flags are not passed to GeneratorUtils, so
		/// the result depends entirely on GeneratorUtils.IsAllLinksValid applied to the rule
		/// objects.
		/// </summary>
		internal bool IsAllLinksValid()
		{
			if (!GeneratorUtils.IsAllLinksValid(Meta)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Turns the "meta" dictionary into rule objects. It reads the "rules" sub-dictionary,
		/// ignores its keys, and builds one object per value chosen by that value's "choice"
		/// string. For example, rules {"a": {"choice": "threat", "distance": "far", "time": 3,
		/// "prob": 50}} yields a list holding one Threat with Distance far, Time 3 and Prob 50.
		/// </summary>
		private List<Object> CreateMeta(Dictionary<String, Object> data)
		{
			var result = new List<Object>();
			// With no "rules" key the method returns an empty list rather than null, so Meta is
			// non-null whenever this path is taken.
			if(!data.ContainsKey("rules")) {
				return result;
			}
			var MetaData = JsonUtils.JsonGet<Dictionary<String, Object>>("rules", data);
			// Iterates the dictionary's values, so the order of Meta follows the dictionary's
			// enumeration order. The keys of "rules" play no part in the result.
			foreach(var x in MetaData.Values)
			{
				// A direct cast: a rule entry that is not itself a dictionary throws
				// InvalidCastException and aborts the whole constructor.
				var d = (Dictionary<String, Object>)x;
			 	var MetaName = JsonUtils.JsonGet<String>("choice", d);
				// Each test is an exact, case-sensitive string comparison. The first match builds
				// its object and continues to the next entry, so each entry yields at most one
				// object.
				if(MetaName == "dontSit") {
		  			result.Add(new DontSit(this.Storage, d));
		  			continue;
				}
				if(MetaName == "gotoNearFromFar") {
		  			result.Add(new GotoNearFromFar(this.Storage, d));
		  			continue;
				}
				if(MetaName == "gotoMiddle") {
		  			result.Add(new GotoMiddle(this.Storage, d));
		  			continue;
				}
				if(MetaName == "gotoNear") {
		  			result.Add(new GotoNear(this.Storage, d));
		  			continue;
				}
				if(MetaName == "sitNear") {
		  			result.Add(new SitNear(this.Storage, d));
		  			continue;
				}
				if(MetaName == "sitMiddle") {
		  			result.Add(new SitMiddle(this.Storage, d));
		  			continue;
				}
				if(MetaName == "sitFar") {
		  			result.Add(new SitFar(this.Storage, d));
		  			continue;
				}
				if(MetaName == "sitWhenReload") {
		  			result.Add(new SitWhenReload(this.Storage, d));
		  			continue;
				}
				if(MetaName == "throwGrenadeWithPeriod") {
		  			result.Add(new ThrowGrenadeWithPeriod(this.Storage, d));
		  			continue;
				}
				if(MetaName == "throwGrenadeInPrepare") {
		  			result.Add(new ThrowGrenadeInPrepare(this.Storage, d));
		  			continue;
				}
				if(MetaName == "prepareTime") {
		  			result.Add(new PrepareTime(this.Storage, d));
		  			continue;
				}
				if(MetaName == "threat") {
		  			result.Add(new Threat(this.Storage, d));
		  			continue;
				}
				if(MetaName == "botShield") {
		  			result.Add(new BotShield(this.Storage, d));
		  			continue;
				}
				if(MetaName == "firstAction") {
		  			result.Add(new FirstAction(this.Storage, d));
		  			continue;
				}
				if(MetaName == "summonBotsAction") {
		  			result.Add(new SummonBotsAction(this.Storage, d));
		  			continue;
				}
				if(MetaName == "summonBotsAfterDeath") {
		  			result.Add(new SummonBotsAfterDeath(this.Storage, d));
		  			continue;
				}
				if(MetaName == "threatThenGoTo") {
		  			result.Add(new ThreatThenGoTo(this.Storage, d));
		  			continue;
				}
				if(MetaName == "swapGrenadeWithFire") {
		  			result.Add(new SwapGrenadeWithFire(this.Storage, d));
		  			continue;
				}
				if(MetaName == "runNearWhenLeaveAlone") {
		  			result.Add(new RunNearWhenLeaveAlone(this.Storage, d));
		  			continue;
				}
				if(MetaName == "ressurectIfKilledNotByPsyshot") {
		  			result.Add(new RessurectIfKilledNotByPsyshot(this.Storage, d));
		  			continue;
				}
				if(MetaName == "superShot") {
		  			result.Add(new SuperShot(this.Storage, d));
		  			continue;
				}
				// Reached only when "choice" matches none of the 21 names above. The entry is then
				// reported through GeneratorUtils, together with this entry, the field name "Meta"
				// and the raw data, and no object is added to the result for it.
				GeneratorUtils.CantCreateJBuilderElement(this, "Meta", MetaName, d);
			}
		 	// The list holds objects only for recognised entries, so it can be shorter than the
		 	// number of values under "rules".
		 	return result;
		}



		/// <summary>
		/// Settings for the "botShield" rule: a distance band, a health percent, a probability, a
		/// min/max time pair, a prepare time, and two flags for shielding after a threat or after a
		/// reload.
		/// </summary>
		internal class BotShield
		{
			/// <summary>
			/// None is the first member and so equals 0, the default value of the enum. A Distance
			/// field that no branch assigns therefore reads as None.
			/// </summary>
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Boolean
				ShieldAfterReload;
			internal readonly Boolean
				ShieldAfterThreat;
			internal readonly Storage Storage;

			/// <summary>
			/// Each integer setting lives in its own IntEx created per instance. The properties
			/// below read and write through it rather than storing a plain int.
			/// </summary>
			private readonly IntEx HealthPercent_countable_helper__ = IntEx.Create();
			private readonly IntEx MaxTime_countable_helper__ = IntEx.Create();
			private readonly IntEx MinTime_countable_helper__ = IntEx.Create();
			private readonly IntEx PrepareTime_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal BotShield(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				// Only "near", "normal" and "far" set Distance. Any other string, including a
				// different letter case, leaves it at None. The three ifs are independent, but at
				// most one of them can match.
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
				// Every integer key passes 0 as the fallback to JsonGetInt, and the order of these
				// reads has no effect, since each writes a separate helper.
				HealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("healthPercent", data, 0);
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				MinTime_countable_helper__.Val = JsonUtils.JsonGetInt("minTime", data, 0);
				MaxTime_countable_helper__.Val = JsonUtils.JsonGetInt("maxTime", data, 0);
				PrepareTime_countable_helper__.Val = JsonUtils.JsonGetInt("prepareTime", data, 0);
				// The two flags are plain Booleans rather than IntEx-backed values, read with
				// false as their fallback.
				ShieldAfterThreat = JsonUtils.JsonGet<Boolean>("shieldAfterThreat", data, false);
				ShieldAfterReload = JsonUtils.JsonGet<Boolean>("shieldAfterReload", data, false);
			}


			/// <summary>
			/// Builds the rule from explicit values. The argument order matches the order of the
			/// JSON reads in the dictionary constructor, not the alphabetical order of the
			/// properties.
			/// </summary>
			internal BotShield(
				Storage storage,
				DistanceTypeE distance,
				int healthPercent,
				int prob,
				int minTime,
				int maxTime,
				int prepareTime,
				Boolean shieldAfterThreat,
				Boolean shieldAfterReload)
			{
				this.Storage = storage;
				this.Distance = distance;
				HealthPercent_countable_helper__.Val = healthPercent;
				Prob_countable_helper__.Val = prob;
				MinTime_countable_helper__.Val = minTime;
				MaxTime_countable_helper__.Val = maxTime;
				PrepareTime_countable_helper__.Val = prepareTime;
				ShieldAfterThreat = shieldAfterThreat;
				ShieldAfterReload = shieldAfterReload;
			}




			/// <summary>
			/// Each of these properties forwards to its IntEx's Val. The setters are private, so
			/// only this class can change a value after construction.
			/// </summary>
			internal int
				HealthPercent
			{
			get
			{
				return HealthPercent_countable_helper__.Val;
			}
			private set
			{
				HealthPercent_countable_helper__.Val = value;
			}
			}

			internal int
				MaxTime
			{
			get
			{
				return MaxTime_countable_helper__.Val;
			}
			private set
			{
				MaxTime_countable_helper__.Val = value;
			}
			}

			internal int
				MinTime
			{
			get
			{
				return MinTime_countable_helper__.Val;
			}
			private set
			{
				MinTime_countable_helper__.Val = value;
			}
			}

			internal int
				PrepareTime
			{
			get
			{
				return PrepareTime_countable_helper__.Val;
			}
			private set
			{
				PrepareTime_countable_helper__.Val = value;
			}
			}

			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Marker rule for "dontSit": it carries no settings, and its dictionary constructor
		/// ignores the data it is given.
		/// </summary>
		internal class DontSit
		{
			internal readonly Storage Storage;


			
			
			internal DontSit(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
			}
		
		
			internal DontSit(
				Storage storage)
			{
				this.Storage = storage;
			}




		}
		
		/// <summary>
		/// Settings for "firstAction": two independent probabilities read from "probShield" and
		/// "probThreat", each passing 0 as the fallback.
		/// </summary>
		internal class FirstAction
		{
			internal readonly Storage Storage;


			private readonly IntEx ProbShield_countable_helper__ = IntEx.Create();
			private readonly IntEx ProbThreat_countable_helper__ = IntEx.Create();
			
			internal FirstAction(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				ProbShield_countable_helper__.Val = JsonUtils.JsonGetInt("probShield", data, 0);
				ProbThreat_countable_helper__.Val = JsonUtils.JsonGetInt("probThreat", data, 0);
			}


			internal FirstAction(
				Storage storage,
				int probShield,
				int probThreat)
			{
				this.Storage = storage;
				ProbShield_countable_helper__.Val = probShield;
				ProbThreat_countable_helper__.Val = probThreat;
			}




			/// <summary>
			/// Both properties below are read-through views of their IntEx helpers, writable only
			/// from inside this class.
			/// </summary>
			internal int
				ProbShield
			{
			get
			{
				return ProbShield_countable_helper__.Val;
			}
			private set
			{
				ProbShield_countable_helper__.Val = value;
			}
			}

			internal int
				ProbThreat
			{
			get
			{
				return ProbThreat_countable_helper__.Val;
			}
			private set
			{
				ProbThreat_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "gotoMiddle". GotoNear and GotoNearFromFar have the same three keys, prob,
		/// probSuppression and healthPercent, read the same way, so any change to one shape may
		/// need mirroring in the others.
		/// </summary>
		internal class GotoMiddle
		{
			internal readonly Storage Storage;


			private readonly IntEx HealthPercent_countable_helper__ = IntEx.Create();
			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal GotoMiddle(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
				HealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("healthPercent", data, 0);
			}


			/// <summary>
			/// The explicit constructor takes prob, probSuppression and healthPercent in that
			/// order, matching the JSON reads above.
			/// </summary>
			internal GotoMiddle(
				Storage storage,
				int prob,
				int probSuppression,
				int healthPercent)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
				HealthPercent_countable_helper__.Val = healthPercent;
			}




			internal int
				HealthPercent
			{
			get
			{
				return HealthPercent_countable_helper__.Val;
			}
			private set
			{
				HealthPercent_countable_helper__.Val = value;
			}
			}

			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "gotoNear", laid out exactly like GotoMiddle. It is a separate type so that
		/// callers can tell the two choices apart by type alone.
		/// </summary>
		internal class GotoNear
		{
			internal readonly Storage Storage;


			private readonly IntEx HealthPercent_countable_helper__ = IntEx.Create();
			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal GotoNear(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
				HealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("healthPercent", data, 0);
			}


			internal GotoNear(
				Storage storage,
				int prob,
				int probSuppression,
				int healthPercent)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
				HealthPercent_countable_helper__.Val = healthPercent;
			}




			internal int
				HealthPercent
			{
			get
			{
				return HealthPercent_countable_helper__.Val;
			}
			private set
			{
				HealthPercent_countable_helper__.Val = value;
			}
			}

			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "gotoNearFromFar", the third class with the prob, probSuppression and
		/// healthPercent layout.
		/// </summary>
		internal class GotoNearFromFar
		{
			internal readonly Storage Storage;


			private readonly IntEx HealthPercent_countable_helper__ = IntEx.Create();
			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal GotoNearFromFar(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
				HealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("healthPercent", data, 0);
			}


			internal GotoNearFromFar(
				Storage storage,
				int prob,
				int probSuppression,
				int healthPercent)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
				HealthPercent_countable_helper__.Val = healthPercent;
			}




			internal int
				HealthPercent
			{
			get
			{
				return HealthPercent_countable_helper__.Val;
			}
			private set
			{
				HealthPercent_countable_helper__.Val = value;
			}
			}

			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "prepareTime": a single integer read from "timeMsec", with 0 passed as the
		/// fallback.
		/// </summary>
		internal class PrepareTime
		{
			internal readonly Storage Storage;


			private readonly IntEx TimeMsec_countable_helper__ = IntEx.Create();
			
			internal PrepareTime(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				TimeMsec_countable_helper__.Val = JsonUtils.JsonGetInt("timeMsec", data, 0);
			}


			internal PrepareTime(
				Storage storage,
				int timeMsec)
			{
				this.Storage = storage;
				TimeMsec_countable_helper__.Val = timeMsec;
			}




			internal int
				TimeMsec
			{
			get
			{
				return TimeMsec_countable_helper__.Val;
			}
			private set
			{
				TimeMsec_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "ressurectIfKilledNotByPsyshot": a single integer read from
		/// "ressurectHealthPercent". The spelling of the key must match the incoming data exactly.
		/// </summary>
		internal class RessurectIfKilledNotByPsyshot
		{
			internal readonly Storage Storage;


			private readonly IntEx RessurectHealthPercent_countable_helper__ = IntEx.Create();
			
			internal RessurectIfKilledNotByPsyshot(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				RessurectHealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("ressurectHealthPercent", data, 0);
			}


			internal RessurectIfKilledNotByPsyshot(
				Storage storage,
				int ressurectHealthPercent)
			{
				this.Storage = storage;
				RessurectHealthPercent_countable_helper__.Val = ressurectHealthPercent;
			}




			internal int
				RessurectHealthPercent
			{
			get
			{
				return RessurectHealthPercent_countable_helper__.Val;
			}
			private set
			{
				RessurectHealthPercent_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Marker rule for "runNearWhenLeaveAlone" with no settings. Both constructors only record
		/// Storage.
		/// </summary>
		internal class RunNearWhenLeaveAlone
		{
			internal readonly Storage Storage;


			
			
			internal RunNearWhenLeaveAlone(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
			}
		
		
			internal RunNearWhenLeaveAlone(
				Storage storage)
			{
				this.Storage = storage;
			}




		}
		
		/// <summary>
		/// Settings for "sitFar". SitMiddle and SitNear share the same prob/probSuppression layout
		/// and read them the same way.
		/// </summary>
		internal class SitFar
		{
			internal readonly Storage Storage;


			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal SitFar(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
			}


			/// <summary>
			/// The explicit constructor takes prob, then probSuppression, matching the read order
			/// of the dictionary constructor.
			/// </summary>
			internal SitFar(
				Storage storage,
				int prob,
				int probSuppression)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
			}




			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "sitMiddle", laid out exactly like SitFar.
		/// </summary>
		internal class SitMiddle
		{
			internal readonly Storage Storage;


			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal SitMiddle(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
			}


			internal SitMiddle(
				Storage storage,
				int prob,
				int probSuppression)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
			}




			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "sitNear", the third prob/probSuppression class.
		/// </summary>
		internal class SitNear
		{
			internal readonly Storage Storage;


			private readonly IntEx ProbSuppression_countable_helper__ = IntEx.Create();
			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal SitNear(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
				ProbSuppression_countable_helper__.Val = JsonUtils.JsonGetInt("probSuppression", data, 0);
			}


			internal SitNear(
				Storage storage,
				int prob,
				int probSuppression)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
				ProbSuppression_countable_helper__.Val = probSuppression;
			}




			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				ProbSuppression
			{
			get
			{
				return ProbSuppression_countable_helper__.Val;
			}
			private set
			{
				ProbSuppression_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "sitWhenReload": only a distance band. It declares its own DistanceTypeE,
		/// which is a different type from the enums of the same name in the other classes, so
		/// values cannot be assigned across classes without a cast.
		/// </summary>
		internal class SitWhenReload
		{
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Storage Storage;

			
			internal SitWhenReload(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				// As in BotShield, an unrecognised or differently cased "distance" leaves Distance
				// at None.
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
			}


			internal SitWhenReload(
				Storage storage,
				DistanceTypeE distance)
			{
				this.Storage = storage;
				this.Distance = distance;
			}




		}
		
		/// <summary>
		/// Settings for "summonBotsAction": a distance band plus integers read from "healthPercent"
		/// and "time", each passing 0 as the fallback.
		/// </summary>
		internal class SummonBotsAction
		{
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Storage Storage;

			private readonly IntEx HealthPercent_countable_helper__ = IntEx.Create();
			private readonly IntEx Time_countable_helper__ = IntEx.Create();
			
			internal SummonBotsAction(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				// Distance is parsed the same way as in the other distance-bearing classes and
				// falls back to None when no branch matches.
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
				HealthPercent_countable_helper__.Val = JsonUtils.JsonGetInt("healthPercent", data, 0);
				Time_countable_helper__.Val = JsonUtils.JsonGetInt("time", data, 0);
			}


			/// <summary>
			/// Takes distance, healthPercent and time in the order the dictionary constructor reads
			/// them.
			/// </summary>
			internal SummonBotsAction(
				Storage storage,
				DistanceTypeE distance,
				int healthPercent,
				int time)
			{
				this.Storage = storage;
				this.Distance = distance;
				HealthPercent_countable_helper__.Val = healthPercent;
				Time_countable_helper__.Val = time;
			}




			internal int
				HealthPercent
			{
			get
			{
				return HealthPercent_countable_helper__.Val;
			}
			private set
			{
				HealthPercent_countable_helper__.Val = value;
			}
			}

			internal int
				Time
			{
			get
			{
				return Time_countable_helper__.Val;
			}
			private set
			{
				Time_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Marker rule for "summonBotsAfterDeath" with no settings. The data dictionary is accepted
		/// but not read.
		/// </summary>
		internal class SummonBotsAfterDeath
		{
			internal readonly Storage Storage;


			
			
			internal SummonBotsAfterDeath(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
			}
		
		
			internal SummonBotsAfterDeath(
				Storage storage)
			{
				this.Storage = storage;
			}




		}
		
		/// <summary>
		/// Settings for "superShot": integers read from "accumTimeMSec" and "damagePercent". The
		/// key casing (MSec) must match the incoming data exactly.
		/// </summary>
		internal class SuperShot
		{
			internal readonly Storage Storage;


			private readonly IntEx AccumTimeMSec_countable_helper__ = IntEx.Create();
			private readonly IntEx DamagePercent_countable_helper__ = IntEx.Create();
			
			internal SuperShot(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				AccumTimeMSec_countable_helper__.Val = JsonUtils.JsonGetInt("accumTimeMSec", data, 0);
				DamagePercent_countable_helper__.Val = JsonUtils.JsonGetInt("damagePercent", data, 0);
			}


			internal SuperShot(
				Storage storage,
				int accumTimeMSec,
				int damagePercent)
			{
				this.Storage = storage;
				AccumTimeMSec_countable_helper__.Val = accumTimeMSec;
				DamagePercent_countable_helper__.Val = damagePercent;
			}




			internal int
				AccumTimeMSec
			{
			get
			{
				return AccumTimeMSec_countable_helper__.Val;
			}
			private set
			{
				AccumTimeMSec_countable_helper__.Val = value;
			}
			}

			internal int
				DamagePercent
			{
			get
			{
				return DamagePercent_countable_helper__.Val;
			}
			private set
			{
				DamagePercent_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "swapGrenadeWithFire": a count from "throwGrenadesCount" and a value from
		/// "throwGrenadesDelayMSec", each passing 0 as the fallback.
		/// </summary>
		internal class SwapGrenadeWithFire
		{
			internal readonly Storage Storage;


			private readonly IntEx ThrowGrenadesCount_countable_helper__ = IntEx.Create();
			private readonly IntEx ThrowGrenadesDelayMSec_countable_helper__ = IntEx.Create();
			
			internal SwapGrenadeWithFire(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				ThrowGrenadesCount_countable_helper__.Val = JsonUtils.JsonGetInt("throwGrenadesCount", data, 0);
				ThrowGrenadesDelayMSec_countable_helper__.Val = JsonUtils.JsonGetInt("throwGrenadesDelayMSec", data, 0);
			}


			internal SwapGrenadeWithFire(
				Storage storage,
				int throwGrenadesCount,
				int throwGrenadesDelayMSec)
			{
				this.Storage = storage;
				ThrowGrenadesCount_countable_helper__.Val = throwGrenadesCount;
				ThrowGrenadesDelayMSec_countable_helper__.Val = throwGrenadesDelayMSec;
			}




			internal int
				ThrowGrenadesCount
			{
			get
			{
				return ThrowGrenadesCount_countable_helper__.Val;
			}
			private set
			{
				ThrowGrenadesCount_countable_helper__.Val = value;
			}
			}

			internal int
				ThrowGrenadesDelayMSec
			{
			get
			{
				return ThrowGrenadesDelayMSec_countable_helper__.Val;
			}
			private set
			{
				ThrowGrenadesDelayMSec_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "threat": a distance band, a time and a probability. Its explicit
		/// constructor takes time before prob, the same order as the JSON reads.
		/// </summary>
		internal class Threat
		{
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Storage Storage;

			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			private readonly IntEx Time_countable_helper__ = IntEx.Create();
			
			internal Threat(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				// Falls back to None for any "distance" string other than the three exact names.
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
				Time_countable_helper__.Val = JsonUtils.JsonGetInt("time", data, 0);
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
			}


			internal Threat(
				Storage storage,
				DistanceTypeE distance,
				int time,
				int prob)
			{
				this.Storage = storage;
				this.Distance = distance;
				Time_countable_helper__.Val = time;
				Prob_countable_helper__.Val = prob;
			}




			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

			internal int
				Time
			{
			get
			{
				return Time_countable_helper__.Val;
			}
			private set
			{
				Time_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "threatThenGoTo": a distance band plus the integers read from "threatTime"
		/// and "moveTime".
		/// </summary>
		internal class ThreatThenGoTo
		{
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Storage Storage;

			private readonly IntEx MoveTime_countable_helper__ = IntEx.Create();
			private readonly IntEx ThreatTime_countable_helper__ = IntEx.Create();
			
			internal ThreatThenGoTo(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				// Same distance parsing as in Threat. The enum here is this class's own nested
				// DistanceTypeE, not Threat's.
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
				ThreatTime_countable_helper__.Val = JsonUtils.JsonGetInt("threatTime", data, 0);
				MoveTime_countable_helper__.Val = JsonUtils.JsonGetInt("moveTime", data, 0);
			}


			/// <summary>
			/// Takes threatTime before moveTime, matching the order of the JSON reads above.
			/// </summary>
			internal ThreatThenGoTo(
				Storage storage,
				DistanceTypeE distance,
				int threatTime,
				int moveTime)
			{
				this.Storage = storage;
				this.Distance = distance;
				ThreatTime_countable_helper__.Val = threatTime;
				MoveTime_countable_helper__.Val = moveTime;
			}




			internal int
				MoveTime
			{
			get
			{
				return MoveTime_countable_helper__.Val;
			}
			private set
			{
				MoveTime_countable_helper__.Val = value;
			}
			}

			internal int
				ThreatTime
			{
			get
			{
				return ThreatTime_countable_helper__.Val;
			}
			private set
			{
				ThreatTime_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "throwGrenadeInPrepare": a single probability read from "prob", with 0
		/// passed as the fallback.
		/// </summary>
		internal class ThrowGrenadeInPrepare
		{
			internal readonly Storage Storage;


			private readonly IntEx Prob_countable_helper__ = IntEx.Create();
			
			internal ThrowGrenadeInPrepare(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = JsonUtils.JsonGetInt("prob", data, 0);
			}


			internal ThrowGrenadeInPrepare(
				Storage storage,
				int prob)
			{
				this.Storage = storage;
				Prob_countable_helper__.Val = prob;
			}




			internal int
				Prob
			{
			get
			{
				return Prob_countable_helper__.Val;
			}
			private set
			{
				Prob_countable_helper__.Val = value;
			}
			}

		}
		
		/// <summary>
		/// Settings for "throwGrenadeWithPeriod": only a distance band, parsed like the others and
		/// left at None when "distance" is not one of the three exact names.
		/// </summary>
		internal class ThrowGrenadeWithPeriod
		{
			public enum DistanceTypeE
			{
				None, near, normal, far
			}


			internal readonly DistanceTypeE
				Distance;
			internal readonly Storage Storage;

			
			internal ThrowGrenadeWithPeriod(Storage storage, Dictionary<String, Object> data)
			{
				this.Storage = storage;
				var DistanceName = JsonUtils.JsonGet<String>("distance", data);
				if(DistanceName == "near") {
					this.Distance = DistanceTypeE.near;
				}
				if(DistanceName == "normal") {
					this.Distance = DistanceTypeE.normal;
				}
				if(DistanceName == "far") {
					this.Distance = DistanceTypeE.far;
				}
			}


			/// <summary>
			/// Explicit constructor. The caller supplies the distance directly, so None can be set
			/// here as well as by failed parsing.
			/// </summary>
			internal ThrowGrenadeWithPeriod(
				Storage storage,
				DistanceTypeE distance)
			{
				this.Storage = storage;
				this.Distance = distance;
			}




		}
		
	}//class MoveRules

}//namespace ServerData
