/*
 * Holds typed values under string keys, loads them from an XML defaults asset and from
 * PlayerPrefs, and writes them back as XML. Awake merges defaultsXml first and then, when
 * persistent, the PlayerPrefs string stored under the GameObject's name, so saved values override
 * defaults key by key. Set stores a value and raises changed for that key and for every computed
 * key that depends on it, directly or through other computed keys, clearing their cached results
 * on the way. A static list of codecs turns each supported .NET type into an entry element with
 * type and key attributes and back.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Linq;
using System.Globalization;

using Object = UnityEngine.Object;

// Store is really a key value store of typed values, similar to a Java properties object

namespace Fenvaria {
	// monobehaviour objects can be declared as globals
	// and defaults.xml can be set in the inspector

	// Store is really a key value store of typed values, similar to a Java properties object

	public class Store : MonoBehaviour {
		/// <summary>
		/// Optional; an absent asset or empty text leaves the database untouched.
		/// </summary>
		public TextAsset defaultsXml;
		
		/// <summary>
		/// When set, Awake reads the PlayerPrefs string keyed by this component's name and pause or
		/// quit writes it, so two persistent stores need distinct names.
		/// </summary>
		public bool persistent;
		public bool obfuscate = true;
		
		/// <summary>
		/// Values are the stored objects themselves, or ComputedValue wrappers created by Define.
		/// </summary>
		Dictionary<string, object> _db = new Dictionary<string, object>();
		/// <summary>
		/// Shared by every Store; the order of adding decides which codec FindCodec returns first.
		/// </summary>
		static List<Codec> _codecs;
		
		static Store() {
			_codecs = new List<Codec>();
			
			_codecs.Add(new IntCodec());
			_codecs.Add(new FloatCodec());
			_codecs.Add(new StringCodec());
			
			_codecs.Add(new BoolCodec());
			
			_codecs.Add(new DateTimeCodec());
			_codecs.Add(new Vector2Codec());
			_codecs.Add(new Vector3Codec());
			_codecs.Add(new Vector4Codec());
			
			// Add custom codecs here
			_codecs.Add(new XElementCodec());
		}
		
		// event on key change
		public event Action<string> changed;
	
		public void Awake() {
			Log.print("[i] Store " + name + " boots");
			
			// load from defaults
			LoadDefaults();			
			
			// load into database
			if(persistent) {
				if(PlayerPrefs.HasKey(name)) {
					string data = PlayerPrefs.GetString(name);
					if(obfuscate) {
						data = SecurityUtils.Unobfuscate(data);
					}
					// Merge goes through Set, so each saved entry replaces the default under the
					// same key and raises changed.
					Merge(data);
				}
				else {
					Log.print("[i] PlayerPrefs has no data for key " + name);
				}
			}
		}
		
		/// <summary>
		/// With clear true the whole database, computed definitions included, is emptied before
		/// merging; nothing is cleared when there is no defaults text.
		/// </summary>
		public void LoadDefaults(bool clear = false) {
			// load defaults into database
			if(defaultsXml!=null && !string.IsNullOrEmpty(defaultsXml.text)) {
				if(clear) {
					_db.Clear();
				}
				Merge(defaultsXml.text);
			}
		}
		
		// really? PlayerPrefs persist only on Awake and app pause iOS
		// https://forum.unity3d.com/threads/playerprefs-setinit-onapplicationquit-and-mac-os-x.5774/
		void OnApplicationPause() {
			if(!persistent) {
				return;
			}
			Persist();
		}
		
		void OnApplicationQuit() {
			if(!persistent) {
				return;
			}
			Persist();
		}

		// persist data to player prefs
		public void Persist() {
			// Computed keys are left out of the XML, so only Define recreates them.
			string data = ToXml();
			
			if(obfuscate) {
				data = SecurityUtils.Obfuscate(data);
			}
			
			PlayerPrefs.SetString(name, data);
		}
		
		void Print() {
			Log.print("[i] Contents of key value store " + name);
			foreach(KeyValuePair<string, object> e in _db) {
				Log.print("    " + e.Value.GetType().ToString() + " " + e.Key + " -> " + e.Value.ToString());
			}
		}
		
		/// <summary>
		/// Replaces any entry, a computed one included, with the plain value; changed fires even
		/// when the value is the same.
		/// </summary>
		public void Set<T>(string key, T value) {
			_db[key] = value;
			FireChanged(key);
		}
		
		/// <summary>
		/// T must be the exact stored type: a boxed int read through Get&lt;float&gt; throws
		/// InvalidCastException. Computed entries return their cached result, computed on first
		/// read. A missing key returns defaultValue without storing it.
		/// </summary>
		public T Get<T>(string key, T defaultValue = default(T)) {
			if(_db.ContainsKey(key)) {
				object value = _db[key];
				if(value is ComputedValue) {
					ComputedValue computedValue = value as ComputedValue;
					return (T)computedValue.value;
				}
				else {
					return (T)value;
				}
			}
			return defaultValue;
		}

		public bool HasKey(string key) {
			return _db.ContainsKey(key);
		}
		
		/// <summary>
		/// Removes without raising changed, and computed keys that depend on it keep their cached
		/// results.
		/// </summary>
		public bool Remove(string key) {
			return _db.Remove(key);
		}
		
		/// <summary>
		/// dependencyKeys is a list separated by spaces, commas or semicolons; compute runs on the
		/// first Get, not here.
		/// </summary>
		public void Define(string key, string dependencyKeys, Func<Store, object> compute) {
			_db[key] = new ComputedValue(this, key, dependencyKeys, compute);
			//We don't fire changed, because there shouldn't be any change because of this definition.
			//changed events are created when actual set calls are executed
		}
		
		/// <summary>
		/// Pairs a compute function with a cached result and the keys whose Set clears that cache.
		/// </summary>
		class ComputedValue {
			public readonly Store store;
			public readonly string key;
			static char[] _seps = { ' ', ',', ';' };
			public readonly string[] dependencyKeys;
			public readonly Func<Store, object> compute;
			
			bool _valid;
			object _computedValue;
			
			public ComputedValue(Store store, string key, string dependency_keys, Func<Store, object> compute) {
				this.store = store;
				this.key = key;
				// Example: "hp, maxHp;level" gives hp, maxHp and level; repeated separators leave
				// no empty names.
				this.dependencyKeys = dependency_keys.Split(_seps, StringSplitOptions.RemoveEmptyEntries);
				this.compute = compute;
				_valid = false;
			}
			
			public object value {
				get {
					if(!_valid) {
						// The result stays cached until Invalidate, which FireChangedRec calls
						// when a dependency is Set.
						_computedValue = compute(store);
						_valid = true;
					}
					return _computedValue;
				}
			}
			
			public bool DependsOnKey(string key) {
				foreach(string k in dependencyKeys) {
					if(k == key) {
						return true;
					}
				}
				return false;
			}
			
			public void Invalidate() {
				_valid = false;
			}
		}
		
		// the origin set key and all dependent keys
		void FireChanged(string key) {
			// Keys are collected before any event is raised, so every dependent cache is already
			// invalid when the first handler runs.
			List<string> keys = new List<string>();
			FireChangedRec(key, keys);
			
			if(changed!=null) {
				foreach(string key2 in keys) {
					changed(key2);
				}
			}
		}
		
		void FireChangedRec(string key, List<string> keys) {
			// The visited list stops repeats and cycles. Example: b depends on a and c on b;
			// Set("a") invalidates b, then c, and raises changed for a, b, c in that order.
			if(!keys.Contains(key)) {
				keys.Add(key);
				
				// go through all keys D that depend on K
				foreach(ComputedValue value in GetDependentComputedValues(key)) {
					// invalidate it
					value.Invalidate();
					// invalidate all keys that depend on D
					FireChangedRec(value.key, keys);
				}
			}
		}
		
		List<ComputedValue> GetDependentComputedValues(string key) {
			List<ComputedValue> values = new List<ComputedValue>();

			foreach(KeyValuePair<string, object> e in _db) {
				ComputedValue value = e.Value as ComputedValue;
				if(value == null) {
					continue;
				}
				if(value.DependsOnKey(key) && !values.Contains(value)) {
					values.Add(value);
				}
			}
			
			return values;
		}
		
		public XDocument ToXDocument() {
			XDocument doc = new XDocument();
			doc.Add(ToXElement());
			return doc;
		}
		
		public XElement ToXElement() {
			XElement e = new XElement("store");
			
			foreach(KeyValuePair<string, object> d in _db) {
				// A computed entry holds a delegate that no codec writes, so it is skipped.
				if(d.Value is ComputedValue) {
					continue;
				}
				
				// Encode returns null for null values and unsupported types, and adding null to an
				// XElement adds nothing, so such entries are left out.
				XElement e2 = Encode(d.Key, d.Value);
				e.Add(e2);
			}
			
			return e;
		}
		
		public string ToXml() {
			return ToXDocument().ToString();
		}
		
		public void Merge(XDocument doc) {
			XElement e = doc.Root;
			
			foreach(XElement e2 in e.Elements()) {
				// Only entry children of the root count; entries with no key or an undecodable
				// value are logged and skipped, leaving any existing value in place.
				if(e2.Name != "entry") {
					continue;
				}
				
				XAttribute keyA = e2.Attribute("key");
				if(keyA == null) {
					Log.print("[i] malformed entry, missing key attribute, ignoring...");
					continue;
				}
				
				object o = Decode(e2);
				if(o == null) {
					Log.print("[i] malformed entry, can't decode object, ignoring...");					
					continue;
				}
				
				Set(keyA.Value, o);
			}
		}
		
		public void Merge(string xml) {
			// XDocument.Parse throws XmlException on text that is not well-formed XML, before any
			// entry is merged.
			XDocument d = XDocument.Parse(xml);
			Merge(d);
		}
		
		// custom codecs to encode .NET data types 
		// https://blogs.msdn.microsoft.com/ericwhite/2013/12/20/codecs-seem-to-me-to-be-a-popular-way-to-factor-transformation-of-data/
		
		abstract class Codec {
			/// <summary>
			/// Written as the entry's type attribute and matched by FindCodec(string) when
			/// decoding.
			/// </summary>
			public readonly string name;
			/// <summary>
			/// Lookup needs an exact match; null matches entries that have no encoding attribute.
			/// </summary>
			public readonly string encoding;
			public readonly Type type;
			
			public abstract void Encode(object o, XElement e);
			public abstract object Decode(XElement e);
			
			protected Codec(Type type, string name, string encoding = null) {
				this.name = name;
				this.encoding = encoding;
				this.type = type;
			}

			// attribute -> attribute text || element -> string content
			protected string GetEncodedValue(XElement e) {
				// A value attribute wins over element text, so attribute-style and text-style
				// entries both decode.
				XAttribute c = e.Attribute("value");
				if(c != null) {
					return c.Value; 
				}
				return e.Value;
			}
			
			protected int GetIntAttrib(XElement e, string name, int defaultValue = 0) {
				XAttribute a = e.Attribute(name);
				if(a == null) {
					return defaultValue;
				}
				int i;
				if(Int32.TryParse(a.Value, out i)) {
					return i;
				}
				return defaultValue;
			}
			
			protected float GetFloatAttrib(XElement e, string name, float defaultValue = 0.0f) {
				XAttribute a = e.Attribute(name);
				if(a == null) {
					return defaultValue;
				}
				float f;
				// Invariant-culture parsing matches the way XAttribute formats a float value
				// passed to it.
				if(Single.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
					return f;
				}
				return defaultValue;
			}
		}
		
		// encode an int value type
		class IntCodec : Codec {
			public IntCodec() : base(typeof(int), "int") { }
			
			public override void Encode(object o, XElement e) {
				e.Add(new XAttribute("value", ((int)o).ToString()));
			}
			
			public override object Decode(XElement e) {
				int i;
				// Unparsable text decodes to 0 rather than null, so Merge still stores the key.
				if(Int32.TryParse(GetEncodedValue(e), out i)) {
					return i;
				}
				else {
					return 0;
				}
			}
		}
				
		// encode a float value type
		class FloatCodec : Codec {
			public FloatCodec() : base(typeof(float), "float") { }
			
			public override void Encode(object o, XElement e) {
				e.Add(new XAttribute("value", ((float)o).ToString()));
			}
			
			public override object Decode(XElement e) {
				float f;
				if(Single.TryParse(GetEncodedValue(e), out f)) {
					return f;
				}
				else {
					return 0.0f;
				}
			}
		}
		
		// encode a string reference
		class StringCodec : Codec {
			public StringCodec() : base(typeof(string), "string") { }
			
			public override void Encode(object o, XElement e) {
				// Stored as element text; setting Value escapes XML special characters.
				e.Value = (string)o;
			}
			
			public override object Decode(XElement e) {
				return GetEncodedValue(e);
			}
		}
		
		class BoolCodec : Codec {
			public BoolCodec() : base(typeof(bool), "bool") { }
			
			public override void Encode(object o, XElement e) {
				e.Add(new XAttribute("value", (bool)o == true ? "true" : "false"));
			}
			
			public override object Decode(XElement e) {
				// Exact, case-sensitive comparison: anything but "true" reads as false.
				return GetEncodedValue(e) == "true";
			}
		}
		
		// encode unity3d 32 bit value types
		
		class DateTimeCodec : Codec {
			public DateTimeCodec() : base(typeof(DateTime), "datetime") { }
			
			public override void Encode(object o, XElement e) {
				// Only year through second is written, so milliseconds and DateTime.Kind do not
				// survive a round trip.
				DateTime t = (DateTime)o;
				e.Add(new XAttribute("year", t.Year));
				e.Add(new XAttribute("month", t.Month));
				e.Add(new XAttribute("day", t.Day));
				e.Add(new XAttribute("hour", t.Hour));
				e.Add(new XAttribute("minute", t.Minute));
				e.Add(new XAttribute("second", t.Second));
			}
			
			public override object Decode(XElement e) {
				int year = GetIntAttrib(e, "year", 0);
				int month = GetIntAttrib(e, "month", 0);
				int day = GetIntAttrib(e, "day", 0);
				
				int hour = GetIntAttrib(e, "hour", 0);
				int minute = GetIntAttrib(e, "minute", 0);
				int second = GetIntAttrib(e, "second", 0);
				
				return new DateTime(year, month, day, hour, minute, second);
			}
		}
		
		class Vector2Codec : Codec {
			public Vector2Codec() : base(typeof(Vector2), "Vector2") { }
			
			public override void Encode(object o, XElement e) {
				Vector2 v = (Vector2)o;
				e.Add(new XAttribute("x", v.x));
				e.Add(new XAttribute("y", v.y));
			}
			
			public override object Decode(XElement e) {
				float x = GetFloatAttrib(e, "x", 0.0f);
				float y = GetFloatAttrib(e, "y", 0.0f);
				return new Vector2(x, y);
			}
		}
		
		class Vector3Codec : Codec {
			public Vector3Codec() : base(typeof(Vector3), "Vector3") { }
			
			public override void Encode(object o, XElement e) {
				Vector3 v = (Vector3)o;
				e.Add(new XAttribute("x", v.x));
				e.Add(new XAttribute("y", v.y));
				e.Add(new XAttribute("z", v.z));
			}
			
			public override object Decode(XElement e) {
				float x = GetFloatAttrib(e, "x", 0.0f);
				float y = GetFloatAttrib(e, "y", 0.0f);
				float z = GetFloatAttrib(e, "z", 0.0f);
				return new Vector3(x, y, z);
			}
		}
		
		class Vector4Codec : Codec {
			public Vector4Codec() : base(typeof(Vector4), "Vector4") { }
			
			public override void Encode(object o, XElement e) {
				Vector4 v = (Vector4)o;
				e.Add(new XAttribute("x", v.x));
				e.Add(new XAttribute("y", v.y));
				e.Add(new XAttribute("z", v.z));
				e.Add(new XAttribute("w", v.w));
			}
			
			public override object Decode(XElement e) {
				float x = GetFloatAttrib(e, "x", 0.0f);
				float y = GetFloatAttrib(e, "y", 0.0f);
				float z = GetFloatAttrib(e, "z", 0.0f);
				float w = GetFloatAttrib(e, "w", 0.0f);
				return new Vector4(x, y, z, w);
			}
		}
		
		// encode an xml element
		class XElementCodec : Codec {
			public XElementCodec() : base(typeof(XElement), "XElement") { }
			
			public override void Encode(object o, XElement e) {
				XElement t = (XElement)o; // here we can explicitely fail!
				e.Add(t);
			}
			
			public override object Decode(XElement e) {
				// Returns the first child node only when it is an element; otherwise null, which
				// Merge logs and skips.
				return e.FirstNode as XElement;
			}
		}
		
		// Store defines generic baseline functionality for encoding / decoding ok?
		// everything else is outside of store
	
		// element in database
		static XElement Encode(string key, object value, string encoding = null) {
			// A null value has no type to encode and isn't saved.
			if(value == null) {
				return null;
			}
			// Lookup uses the exact runtime type, so a double or long value finds no codec.
			Codec codec = FindCodec(value.GetType(), encoding);
			if(codec == null) {
				Log.print("[i] failed to find codec for .NET type " + value.GetType().ToString() + " encoding " + (encoding != null ? encoding : "default"));
				return null;
			}
			
			// Example: Set("score", 5) is written as an entry with type "int", key "score" and
			// value "5".
			XElement e = new XElement("entry");
			e.Add(new XAttribute("type", codec.name));
			e.Add(new XAttribute("key", key));
			if(encoding != null) {
				e.Add(new XAttribute("encoding", encoding));
			}
			
			codec.Encode(value, e);
			
			return e;
		}

			
		static object Decode(XElement e) {
			XAttribute a = e.Attribute("type");
			if(a == null) {
				Log.print("[i] malformed element, can't find type attribute");
				return null;
			}
			
			string encoding = null;
			XAttribute b = e.Attribute("encoding");
			if(b != null) {
				encoding = b.Value;
			}
			
			// The type attribute, not the key, picks the codec, so a key can come back with a
			// different type than it had before.
			Codec codec = FindCodec(a.Value, encoding);
			if(codec == null) {
				Log.print("[i] failed to find codec for type " + a.Value + " encoding " + (encoding != null ? encoding : "default"));
				return null;
			}			
			
			return codec.Decode(e);
		}
		
		// FindCodec by neccessary .NET System.Type
		static Codec FindCodec(Type type, string encoding = null) {
			foreach(Codec codec in _codecs) {
				if(codec.type == type && codec.encoding == encoding) {
					return codec;
				}
			}
			return null;
		}
		
		static Codec FindCodec(string name, string encoding = null) {
			foreach(Codec codec in _codecs) {
				if(codec.name == name && codec.encoding == encoding) {
					return codec;
				}
			}
			return null;
		}		
	}
}
