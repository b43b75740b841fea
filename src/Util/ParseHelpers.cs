/*
 * Writes deserialized JSON values into an object's fields by reflection, converting each value to
 * the field's declared type. ParseField looks up the field and picks a path: enums are parsed from
 * their name, List<T> and List<List<T>> fields go through ParseGenericSingleArgList and
 * ObjectEnumerableToPrimitiveTypeList, Color and numeric fields are converted by full type name,
 * and other fields are assigned unchanged. A missing field or a bad color logs a warning instead
 * of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;


namespace Util
{
	/// <summary>
	/// Contains helper methods to parse serialized data from JSON.
	/// </summary>
	public static class ParseHelpers
	{
		/// <summary>
		/// Delegates passed to List.ConvertAll, one per numeric element type; each boxed element
		/// goes through Convert, so a double 2.7 in an int list becomes 3.
		/// </summary>
		private static Converter<object, int> _toIntConverter = Convert.ToInt32;
		private static Converter<object, long> _toLongConverter = Convert.ToInt64;
		private static Converter<object, float> _toFloatConverter = Convert.ToSingle;
		private static Converter<object, double> _toDoubleConverter = Convert.ToDouble;
		
		public static void ParseField (object targetObj, string fieldName, object value)
		{
			MemberInfo[] members = targetObj.GetType().GetMember(fieldName);
			
			if (members.Length > 0)
			{
				FieldInfo fieldInfo = (FieldInfo)members[0];
				
				if (fieldInfo.FieldType.IsEnum)
				{
					// Enum.Parse takes the constant's name as a string and matches it
					// case-sensitively.
					fieldInfo.SetValue (targetObj, Enum.Parse (fieldInfo.FieldType, value as string));
				}
				else
				{
					bool handled = false;
					
					// Generic list check.
					handled = ParseGenericSingleArgList (targetObj, fieldName, value);
					
					// The list check only consumes List fields; any other field type, or a null
					// value, falls through to the type-name switch.
					if (!handled)
					{
						// Switches on the full name from Type.ToString, so only these exact types
						// are converted; anything else is assigned unchanged and must already
						// match the field's type or SetValue throws.
						switch (fieldInfo.FieldType.ToString ())
						{
						default:
							fieldInfo.SetValue (targetObj, value);
							break;
							
						case "UnityEngine.Color":
							if (Type.GetTypeCode (value.GetType()) == TypeCode.String)
							{
								fieldInfo.SetValue (targetObj, ParseColor (value as string));
							}
							else
							{
								// Starts as opaque magenta (1, 0, 1, 1); a wrong-length array
								// keeps it whole and a non-numeric component keeps that slot's
								// default, so [0, 0.5, 1] yields (0, 0.5, 1, 1).
								Color c = new Color(1.0f, 0f, 1.0f, 1.0f);
								List<object> list = value as List<object>;
								int numComponents = list.Count;
								
								if ((numComponents == 3) || (numComponents == 4))
								{
									for (int i = 0; i < numComponents; i++)
									{
										try {
											c[i] = Convert.ToSingle (list[i]);
										}
										catch (Exception e)
										{
											Debug.LogWarning (fieldName + ": " + e.Message + " -- Component " + i + " is not a number.");
										}
									}
								}
								else
								{
									Debug.LogWarning (fieldName + ": Couldn't parse color (array has " + numComponents + " components).");
								}
								
								fieldInfo.SetValue (targetObj, c);
							}
							break;
							
						// Convert rounds to the nearest even number, so a boxed 2.5 stores 2 and
						// 3.5 stores 4; an unconverted double would not match an int field.
						case "System.Int32":
							fieldInfo.SetValue (targetObj, Convert.ToInt32 (value));
							break;
						case "System.Int64":
							fieldInfo.SetValue (targetObj, Convert.ToInt64 (value));
							break;
						case "System.Single":
							fieldInfo.SetValue (targetObj, Convert.ToSingle (value));
							break;
						case "System.Double":
							fieldInfo.SetValue (targetObj, Convert.ToDouble (value));
							break;
						}
					}
				}
			}
			else
			{
				Debug.LogWarning ("Warning: Field \"" + fieldName + "\" not found in \"" + targetObj.GetType().ToString() + ".\"");
			}
		}
		
		public static bool ParseGenericSingleArgList (object targetObj, string fieldName, object value)
		{
			if (value == null)
				return false;
			
			FieldInfo fieldInfo = targetObj.GetType().GetField (fieldName);
			Type type = fieldInfo.FieldType;
			
			bool handled = false;
			
			if (type.IsGenericType)
			{
				Type genericTypeDef = type.GetGenericTypeDefinition();
				
				if (genericTypeDef == typeof(List<>))
				{
					IEnumerable<object> enumerable = value as IEnumerable<object>;
					
					// Get the list's arg type.
					Type listArgType = type.GetGenericArguments()[0];
					
					// Returns null when T is not string, int, long, float or double, which sends
					// control to the nested-list branch.
					object primitiveTypeList = ObjectEnumerableToPrimitiveTypeList (enumerable, listArgType);
					handled = primitiveTypeList != null;
					
					if (handled)
					{
						fieldInfo.SetValue (targetObj, primitiveTypeList);
					}
					else
					{
						// This is a nested generic!
						if (listArgType.IsGenericType)
						{
							// This is a list of lists.
							genericTypeDef = listArgType.GetGenericTypeDefinition ();
							
							// Create an instance of List<List<float>>
							Type listType = typeof(List<>);
							// Builds the outer list, e.g. List<List<float>>, by reflection because
							// its type is only known at run time; Add is then invoked once per
							// converted inner list.
							Type constructedListType = listType.MakeGenericType (new Type[] { listArgType });
							object instance = Activator.CreateInstance (constructedListType);
							
							// Get a reference to the Add() method.
							MethodInfo addMethodInfo = constructedListType.GetMethod ("Add");
							
							// Only List<List<T>> is supported; for any other inner generic,
							// handled stays false and nothing is stored.
							if (genericTypeDef == typeof(List<>))
							{
								List<List<object>> listOfLists = enumerable.Cast<List<object>>().ToList();
								// An empty list of lists converts as it is.
								handled = true;
								
								foreach (object listItem in enumerable)
								{
									primitiveTypeList = ObjectEnumerableToPrimitiveTypeList (listItem as IEnumerable<object>, listArgType.GetGenericArguments()[0]);
									handled = primitiveTypeList != null;
									
		            				if (handled)
									{
										// Invoke the Add() method.
										addMethodInfo.Invoke (instance, new object[] { primitiveTypeList });
									}
									else
									{
										// An unsupported inner element type stops the loop with
										// handled false; the lists added before it remain and the
										// instance is still assigned below.
										break;
									}
								}
								
								fieldInfo.SetValue (targetObj, instance);
							}
						}
					}
				}
			}
			
			return handled;
		}
		
		public static object ObjectEnumerableToPrimitiveTypeList (IEnumerable<object> enumerable, Type listArtType)
		{
			switch (listArtType.ToString ())
			{
			case "System.String":
				// Strings are cast, not converted, so every element must already be a string or
				// ToList throws InvalidCastException.
				return enumerable.Cast<string>().ToList ();
			case "System.Int32":
				return enumerable.Cast<object>().ToList().ConvertAll (_toIntConverter);
			case "System.Int64":
				return enumerable.Cast<object>().ToList().ConvertAll (_toLongConverter);
			case "System.Single":
				return enumerable.Cast<object>().ToList().ConvertAll (_toFloatConverter);
			case "System.Double":
				return enumerable.Cast<object>().ToList().ConvertAll (_toDoubleConverter);
			}
			
			return null;
		}
		
		public static Color ParseColor (string str)
		{
			string inStr = string.Empty;
			// Keeps only hex digits: "#FF8000" becomes "FF8000", but "0xFF8000" keeps its leading
			// 0 and becomes seven digits, which fails both length checks.
			Regex regEx = new Regex ("[0-9a-fA-F]");
			
			foreach (char c in str)
			{
				if (regEx.IsMatch (c.ToString()))
				{
					inStr += c;
				}
			}
						
			if (inStr.Length == 6)
			{
				// e.g. 0000ff (blue).
				float r = (int)int.Parse (inStr.Substring(0, 2), NumberStyles.AllowHexSpecifier);
				float g = (int)int.Parse (inStr.Substring(2, 2), NumberStyles.AllowHexSpecifier);
				float b = (int)int.Parse (inStr.Substring(4, 2), NumberStyles.AllowHexSpecifier);
				
				// Channels are divided by 255, so "FF8000" gives (1, 0.502, 0) with alpha 1.
				return new Color (r / 255.0f, g / 255.0f, b / 255.0f);
			}
			else if (inStr.Length == 8)
			{
				// e.g. ff0000ff (opaque blue, alpha first).
				float a = (int)int.Parse (inStr.Substring(0, 2), NumberStyles.AllowHexSpecifier);
				float r = (int)int.Parse (inStr.Substring(2, 2), NumberStyles.AllowHexSpecifier);
				float g = (int)int.Parse (inStr.Substring(4, 2), NumberStyles.AllowHexSpecifier);
				float b = (int)int.Parse (inStr.Substring(6, 2), NumberStyles.AllowHexSpecifier);
				
				// Alpha comes from the first pair, so "80FF0000" is red at alpha 128/255 ≈ 0.502.
				return new Color (r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
			}
			
			Debug.LogWarning ("Couldn't parse color: \"" + str + ".\"");
			
			// Any other digit count returns opaque magenta, the same fallback used for bad color
			// arrays.
			return new Color (1, 0.0f, 1);
		}
	}
}
