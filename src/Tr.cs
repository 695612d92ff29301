using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;
using Fenvaria;

// really minimalistic dictionary lookup based translator
// key -> lower -> locale dictionary lookup -> return key 
public class Tr {
	
	// system locale formating
	
	// fallback is when we fail to translate
	// en doesn't need translation but might have long keys (similar to android strings.xml), translation is optional
	static string _fallbackLanguage = "en";
	
	public static CultureInfo systemCultureInfo { get; private set; }
	
	static string _targetLanguage;
	public static CultureInfo targetCultureInfo { get; private set; }
	
	// falls back to system locale
	public static void SetTargetLocale(string locale) {
		// Throws CultureNotFoundException for a name the runtime doesn't know, and the target
		// language stays as before.
		targetCultureInfo = new CultureInfo(locale);
		_targetLanguage = targetCultureInfo.ToString();
		Log.print("[i] Tr will now translate to " + _targetLanguage);
	}
	
	// locale dictionaries
	static Dictionary<string, Dictionary<string, string>> _dict;
	
	static Tr() {
		_dict = new Dictionary<string, Dictionary<string, string>>();

		// Off Android the Java calls throw and are caught, leaving the system culture to fall back
		// to English.
		try {
			// try android system locale detection
			AndroidJavaClass localeClass = new AndroidJavaClass("java.util.Locale");
			AndroidJavaObject localeObject = localeClass.CallStatic<AndroidJavaObject>("getDefault");
			// can't call static "toString" on Locale :-)
      		var language = localeObject.Call<string>("getLanguage");
			var country = localeObject.Call<string>("getCountry");
      		// e.g. language "de" and country "at" give "de-AT"; an empty country gives "de-" which
      		// the CultureInfo constructor rejects, leading to the fallback.
      		var locale = language + "-" + country.ToUpper();
			
			systemCultureInfo = new CultureInfo(locale);
			Log.print("[i] Android systemCultureInfo: <" + systemCultureInfo.ToString() + ">");
		}
		catch(Exception) {
			Log.print("[!] Tr: exception caught during android system locale detection");
		}
		
		if(systemCultureInfo == null) {
			systemCultureInfo = new CultureInfo(_fallbackLanguage);
		}
		
		SetTargetLocale(systemCultureInfo.ToString());
	}
	
	public static string FormatShortTime(DateTime datetime) {
		return datetime.ToString(targetCultureInfo.DateTimeFormat.ShortTimePattern);
	}
	
	/// <summary>
	/// The indexer needs an instance, but the instance holds no state and only forwards to the
	/// static lookup.
	/// </summary>
	public string this[string key, params object[] args] {
		get {
			return anslate(key, args);
		}
	}
	
	static Dictionary<string, string> GetDictionary(string locale) {
		if(!_dict.ContainsKey(locale)) {
			_dict[locale] = new Dictionary<string, string>();
		}
		
		return _dict[locale];
	}
	
	public static string anslate(string key, params object[] args) {
		return anslateTo(_targetLanguage, key, args);
	}
	
	// translate the key into the target language, formatting the results with the given args
	public static string anslateTo(string toLocale, string key, params object[] args) {
		if(key == null) {
			Log.print("[!] Tr: null key");
			return string.Empty;
		}
		
		key = key.Trim();
		
		if(key.Length == 0) {
			Log.print("[!] Tr: empty key");
			return string.Empty;
		}

		// normal strings are only string formatted
		if(key[0] != '.') {
			// A plain key is also a format string, so literal braces in it must be doubled or
			// string.Format throws.
			return string.Format(key, args);
		}
		
		// check whether we are converting to upper or title case
		bool capitalize = key.Length > 1 && Char.IsUpper(key[1]);
		
		bool upper = false;
		if(key.Length > 2 && char.IsUpper(key[2])) {
			upper = true;
		}
		
		// all keys to lower case
		key = key.ToLower();
		
		string val = null;
		
		Dictionary<string, string> dict = GetDictionary(toLocale);
		if(dict.ContainsKey(key)) {
			val = dict[key];
		}
		else {
			// try language instead of locale (en-GB -> en)
			if(toLocale.Length>2) {
				toLocale = toLocale.Substring(0, 2);
				dict = GetDictionary(toLocale);
				if(dict.ContainsKey(key)) {
					val = dict[key];
				}
			}

			// attempt fallback language if everything else fails
			if(val == null) {
				dict = GetDictionary(_fallbackLanguage);
				if(dict.ContainsKey(key)) {
					val = dict[key];
				}
			}
		}

		if(val == null) {
			Log.print("[!] Tr: can't resolve key: " + key);
			// An unresolved key comes back, lower-cased.
			return key;
		}
		
		if(val.Length==0) {
			return val;
		}
		
		if(args.Length>0) {
			string[] translatedArgs = new string[args.Length];
			for(int i=0;i<args.Length;++i) {
				// Each argument is translated too, so a "."-prefixed argument is replaced by its
				// own translation before formatting.
				translatedArgs[i] = anslate(args[i].ToString());
			}
			val = string.Format(val, translatedArgs);
		}
		
		if(upper) {
			return val.ToUpper();
		}
		
		if(capitalize) {
			return Char.ToUpper(val[0]) + val.Substring(1);
		}
		
		return val;
	}
	
	public static void Clear() {
		_dict.Clear();
	}

	// .locale {
	//		key values
	// }
	
	public static void LoadFromTextAsset(string path, bool overlay = false) {
		TextAsset txt = Resources.Load<TextAsset>(path);
		LoadFromString(txt.text, overlay);
	}	
	
	// merge source on top of the existing locale dictionaries
	public static void Merge(string source) {
		LoadFromString(source, true);
	}
	
	public static void LoadFromString(string source, bool overlay = false) {
		if(!overlay) {
			Clear();
		}
		
		Stack<string> contexts = new Stack<string>();
		// The empty base context lets nested block prefixes join as plain string concatenation,
		// e.g. ".menu {" then ".start" gives ".menu.start".
		contexts.Push(string.Empty);

		string context = null;
		
		string[] lines = source.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		foreach(string line in lines) {
			string trimmed = line.Trim();
			
			if(trimmed.Length == 0) {
				continue;
			}
			
			// comment
			if(trimmed[0] == '#') {
				continue;
			}
			
			// '.'? -> context
			if(trimmed[0] == '.') {
				// A line ending in "{" opens a block prefix; any other "." line sets the current
				// key, which lasts until the next "." line, even across blocks.
				if(trimmed[trimmed.Length-1] == '{') {
					string cxt = trimmed.Remove(trimmed.Length-1, 1).Trim();
					if(cxt.Length > 0) {
						contexts.Push(contexts.Peek()+cxt);
					}
				}
				else {
					context = trimmed;
				}
			}
			else if(trimmed[0] == '}') {
				if(contexts.Count>1) {
					contexts.Pop();
				}
				else {
					throw new UnityException("context stack underflow");
				}
			}
			else {
				int p = trimmed.IndexOf(' ');
				if(p==-1) {
					continue;
				}
				
				string key = trimmed.Substring(0, p);
				// Each line is a locale name, one space, then the text; repeat lines for the same
				// key and locale are joined with newlines.
				string val = trimmed.Substring(p+1);
				
				// A text line before any key has no key to go under.
				string cxt = contexts.Peek() + context;
				if(context != null) {
					// GetDictionary is indexed by the first word of the line, so that word must be
					// a locale name like "en" or "de-AT".
					Dictionary<string, string> dict = GetDictionary(key);
					if(dict.ContainsKey(cxt)) {
						dict[cxt] = dict[cxt] + '\n' + val;						
					}
					else {
						dict[cxt] = val;
					}
				}
				else {
					throw new UnityException("key not set");
				}
			}
		}
	}
}
