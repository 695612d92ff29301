/*
 * Reads typed values from XML attributes and child elements. When an attribute is missing or fails
 * to parse, it returns the caller's default instead of throwing.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System;
using System.Globalization;
using UnityEngine;

public static class XmlUtils
{
	public static string[] GetStringsAttrib(XElement el, string attrib, string[] defaultValue = null)
	{
		var str = GetStringAttrib(el, attrib, null);
		if (str == null)
			return defaultValue;
		// Splits on commas and drops empty pieces without trimming: "a,,b" gives a and b, while
		// "a, b" keeps the space in " b".
		return str.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
	}

	public static string GetStringAttrib(XElement el, string attrib, string defaultValue = "")
	{
		if (el.Attribute(attrib) != null)
		{
			return el.Attribute(attrib).Value;
		}
		return defaultValue;
	}

	public static int GetIntAttrib(XElement el, string attrib, int defaultValue = 0)
	{
		int ret = defaultValue;
		if (el.Attribute(attrib) != null)
		{
			try
			{
				ret = int.Parse(el.Attribute(attrib).Value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				// Malformed or overflowing text yields the default rather than an exception.
				return defaultValue;
			}
		}
		return ret;
	}

	public static float GetFloatAttrib(XElement el, string attrib, float defaultValue = 0f)
	{
		float ret = defaultValue;
		if (el.Attribute(attrib) != null)
		{
			try
			{
				ret = float.Parse(el.Attribute(attrib).Value, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
		return ret;
	}

	public static bool GetBoolAttrib(XElement el, string attrib, bool defaultValue = false)
	{
		if (el.Attribute(attrib) != null)
		{
			// Only the exact lowercase text "true" counts; "True" or "1" give false.
			return el.Attribute(attrib).Value == "true";
		}
		return defaultValue;
	}

	public static Dictionary<string, object> ParseSimpleDictionary(XElement el)
	{
		var dict = new Dictionary<string, object>();

		foreach (XElement field in el.Elements())
		{
			// The element name becomes the key, so a later element with the same name overwrites
			// the earlier value.
			string fieldName = field.Name.ToString();
			string strValue = field.Value;

			string fieldType = GetStringAttrib(field, "type", "string");

			// just these for now

			if (fieldType == "string")
			{
				dict[fieldName] = strValue;
			}
			else if (fieldType == "int")
			{
				int value = 0;
				if (!int.TryParse(strValue, out value))
				{
					Debug.LogWarning("[!] failed to parse int value for key " + fieldName);
				}
				// A failed parse still stores 0 after the warning, so the key is always present.
				dict[fieldName] = value;
			}
			else if (fieldType == "float")
			{
				float value = 0f;
				if (!float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					Debug.LogWarning("[!] failed to parse float value for key " + fieldName);
				}
				// As in the int branch, a failed parse stores 0.
				dict[fieldName] = value;
			}
			else if (fieldType == "bool")
			{
				dict[fieldName] = strValue == "true";
			}
			else
			{
				// An unknown type leaves no key in the dictionary.
				Debug.Log("[!] unknown or unsupported type " + fieldType + ", ignoring");
			}
		}

		return dict;
	}
}
