using System;
using Sce.PlayStation.Core;
using System.Reflection;
using System.Collections.Generic;

namespace aldeTor.Helpers
{
	public enum ObjFieldType
	{
		Null,
		Field,
		Property,
		ArrayElement,
		DictElement
	};

	/// <summary>
	/// Resolves a dotted path such as "a.b[2].c" or "d[key]" to one field, property, array element
	/// or dictionary entry, which can then be read or written from strings.
	/// </summary>
	public class ObjFieldSummary
	{
		private string name;

		// object info
		public ObjFieldType type;
		public object obj;
		public Type ft;
		public FieldInfo fi;
		public PropertyInfo pi;
		public MethodInfo set_method;
		public MethodInfo get_method;
		public object[] set_args;
		public Array a;
		public int array_index;
		public object dict;
		public MethodInfo add_method;
		public object[] add_args;
		public MethodInfo tryget_method;
		public object[] tryget_args;
		public bool field_setup;

		public ObjFieldSummary()
		{
			this.field_setup = false;
		}

		public ObjFieldSummary(
			object obj,
			string field)
		{
			this.SetField(obj, field);

			this.name = field;
		}

		public void Reset()
		{
			this.field_setup = false;

			this.name = null;
			this.obj = null;
			this.ft = null;
			this.fi = null;
			this.pi = null;
			this.set_method = null;
			this.get_method = null;
			this.set_args = null;
			this.a = null;
			this.array_index = 0;
			this.dict = null;
			this.add_method = null;
			this.add_args = null;
			this.tryget_method = null;
			this.tryget_args = null;
	}

		public bool SetField(object obj, string field)
		{
			// On failure field_setup is false and SetValue and GetValue return false.
			this.field_setup = this.setupfield(obj, field);
			return this.field_setup;
		}

		bool setupfield(object obj, string field)
		{
			string sfield;
			string sfield_rest;

			string[] FIELD_ARRAY_DELIM = { "[", "]" };
			int array_ndx = -1;
			string array_ndx_str = "";

			// initialize all stuff
			this.Reset();

			// find first dot pos
			int dot_pos = field.IndexOf('.');

			// get current field name ("<name>.<name>") -> "<name>"
			if (dot_pos < 0)
			{
				sfield = field;
				sfield_rest = String.Empty;
			}
			else
			{
				// only ok if its a dict element
				int bra_pos = field.IndexOf('[');
				// A dot before any bracket splits at the dot; otherwise the cut comes after "]",
				// which skips the dot that follows.
				if (bra_pos < 0 || (bra_pos > dot_pos))
				{
					sfield = field.Substring(0, dot_pos);
					sfield_rest = field.Substring(dot_pos+1);
				}
				else
				{
					int ket_pos = field.IndexOf(']');
					sfield = field.Substring(0, ket_pos+1);
					if (field.Length > ket_pos + 1)
					{
						sfield_rest = field.Substring(ket_pos+2);
					}
					else
					{
						sfield_rest = String.Empty;
					}
				}
			}

			// found index spec
			string[] array_ndx_split = sfield.Split(FIELD_ARRAY_DELIM, StringSplitOptions.None);
			sfield = array_ndx_split[0];
			if (array_ndx_split.GetLength(0) > 1)
			{
				// try indexing arrays first
				if (!Int32.TryParse(array_ndx_split[1], out array_ndx))
				{
					// nope, probably string index
					array_ndx = -1;
				}

				// save string
				array_ndx_str = array_ndx_split[1];
			}

			// look for first field index
			// get type of object
			Type ooftype = obj.GetType();

			// get field
			FieldInfo fieldi = ooftype.GetField(sfield);

			// if i couldnt find the field, perhaps its a property?
			if (fieldi == null)
			{
				PropertyInfo propi = ooftype.GetProperty(sfield);

				if (propi == null)
				{
					return false;
				}
				
				// get setter and getter methods
				MethodInfo set_methodi = propi.GetSetMethod();
				MethodInfo get_methodi = propi.GetGetMethod();

				// indexing into a property value is not supported
				if (array_ndx_split.GetLength(0) > 1)
				{
					return false;
				}

				// more names follow, so continue inside the property value
				if (!string.IsNullOrEmpty(sfield_rest))
				{
					if (get_methodi == null)
					{
						return false;
					}
					object prop_obj = get_methodi.Invoke(obj, null);
					if (prop_obj == null)
					{
						return false;
					}
					return this.SetField(prop_obj, sfield_rest);
				}

				// save prop info
				this.type = ObjFieldType.Property;
				this.pi = propi;
				this.obj = obj;

				// sanity check on return
				this.set_method = set_methodi;
				this.get_method = get_methodi;
				this.set_args = new object[1];

				return true;
			}

			// otherwise, deal with field
			// get ref to field value object type
			Type oftypei = fieldi.FieldType;

			// if this is a field element?
			if (oftypei.IsArray)
			{
				// cant index into an array without index type of array
				if (array_ndx < 0)
				{
					return false;
				}

				// get ptr to array object.
				obj = fieldi.GetValue(obj);

				Array arr = (Array)obj;

				// check array index
				if (array_ndx >= arr.GetLength(0))
				{
					return false;
				}

				// update field type
				oftypei = oftypei.GetElementType();

				// this is the end of the line if theres no more names
				if (string.IsNullOrEmpty(sfield_rest))
				{
					// update field info
					this.type = ObjFieldType.ArrayElement;
					this.ft = oftypei;
					this.array_index = array_ndx;
					this.a = arr;
					return true;
				}

				// next field is actually a field inside an obj inside the array
				obj = arr.GetValue(array_ndx);
				// Missing array elements are created on the way so deeper names can be set.
				if (obj == null)
				{
					obj = Activator.CreateInstance(oftypei);
					arr.SetValue(obj, array_ndx);
				}

				// update 
				oftypei = obj.GetType();
			}

			// handle dict types
			if (oftypei.IsGenericType)
			{
				Type oftypei_gen = oftypei.GetGenericTypeDefinition();

				// see if its a dict
				if (oftypei_gen == typeof(Dictionary<,>))
				{
					// get the dict types
					Type[] dict_types = oftypei.GetGenericArguments();
					object[] key = new object[2];
					if (dict_types[0].IsEnum)
					{
						// Dictionary keys are parsed from the bracket text into the key type.
						key[0] = Enum.Parse(dict_types[0], array_ndx_str);
					}
					else
					{
						key[0] = Convert.ChangeType(array_ndx_str, dict_types[0]);
					}

					// get the dict
					object dictobj = fieldi.GetValue(obj);

					// no more? probably trying to add an element to the dict
					if (String.IsNullOrEmpty(sfield_rest))
					{
						// update field info
						this.type = ObjFieldType.DictElement;
						this.dict = dictobj;
						this.ft = dict_types[1];
						this.add_method = oftypei.GetMethod("set_Item");
						this.add_args = new object[2];
						this.add_args[0] = key[0];
						this.tryget_method = oftypei.GetMethod("TryGetValue");
						this.tryget_args = new object[2];
						this.tryget_args[0] = key[0];
						this.tryget_args[1] = null;
						return true;
					}

					// check if key already exists
					MethodInfo tryget = oftypei.GetMethod("TryGetValue");
					key[1] = null;
					tryget.Invoke(dictobj, key);

					// access item by key
					obj = key[1];
					// Missing intermediate dictionary values are created and added.
					if (obj == null)
					{
						// doesnt exist, need to create and assign one
						obj = Activator.CreateInstance(dict_types[1]);

						key[1] = obj;

						MethodInfo add = oftypei.GetMethod("Add");
						add.Invoke(dictobj, key);
					}

					// loop on
					oftypei = obj.GetType();
					array_ndx = 0;
				}
			}
			
			// done yet?
			if (!string.IsNullOrEmpty(sfield_rest))
			{
				// For arrays and dictionaries obj already points at the element; only plain fields
				// need reading here.
				if (array_ndx < 0)
				{
					object old_obj = obj;

					// next field is actually a field inside an obj inside the obj..
					obj = fieldi.GetValue(obj);
					if (obj == null)
					{
						obj = Activator.CreateInstance(fieldi.FieldType);
						fieldi.SetValue(old_obj, obj);
					}
				}

				// recur
				return this.SetField(obj, sfield_rest);
			}

			// save info for field
			this.type = ObjFieldType.Field;
			this.obj = obj;
			this.fi = fieldi;
			this.ft = oftypei;

			return true;
		}

		public bool SetValue(string value)
		{
			if (!this.field_setup)
			{
				return false;
			}

			switch (this.type)
			{
			case ObjFieldType.Field:
				if (this.ft.IsEnum)
				{
					this.fi.SetValue(this.obj, Enum.Parse(this.ft, value));
				}
				else
				{
					// Values are converted with Convert.ChangeType, so only IConvertible targets
					// work.
					this.fi.SetValue(this.obj, System.Convert.ChangeType(value, this.ft));
				}
				break;

			case ObjFieldType.Property:
				if (this.pi.PropertyType.IsEnum)
				{
					this.set_args[0] = Enum.Parse(this.pi.PropertyType, value);
				}
				else
				{
					this.set_args[0] = Convert.ChangeType(value, this.pi.PropertyType);
				}
				this.set_method.Invoke(this.obj, this.set_args);
				break;

			case ObjFieldType.ArrayElement:
				if (this.ft.IsEnum)
				{
					this.a.SetValue(Enum.Parse(this.ft, value), this.array_index);
				}
				else
				{
					this.a.SetValue(Convert.ChangeType(value, this.ft), this.array_index);
				}
				break;

			case ObjFieldType.DictElement:
				if (this.ft.IsEnum)
				{
					this.add_args[1] = Enum.Parse(this.ft, value);
				}
				else
				{
					this.add_args[1] = Convert.ChangeType(value, this.ft);
				}
				this.add_method.Invoke(this.dict, this.add_args);
				break;
			}

			return true;
		}

		public bool GetValue<T>(ref T val)
		{
			object obj;

			if (!this.field_setup)
			{
				return false;
			}

			switch (this.type)
			{
			case ObjFieldType.Field:
				obj = this.fi.GetValue(this.obj);
				break;
			case ObjFieldType.Property:
				obj = this.get_method.Invoke(this.obj, null);
				break;
			case ObjFieldType.ArrayElement:
				obj = this.a.GetValue(this.array_index);
				break;
			case ObjFieldType.DictElement:
				object valitem = null;
				this.tryget_args[1] = valitem;
				if (!(bool)this.tryget_method.Invoke(this.dict, this.tryget_args))
				{
					return false;
				}
				obj = this.tryget_args[1];
				break;
			default:
				obj = this.fi.GetValue(this.obj);
				break;
			}

			// The target type comes from val's current value, so val must not be null.
			val = (T)Convert.ChangeType(obj, val.GetType());

			return true;
		}

		public bool IncrementValue(float increment)
		{
			float val = 0.0f;

			if (!this.field_setup)
			{
				return false;
			}

			// increment value
			this.GetValue(ref val);
			val += increment;
			this.SetValue(val.ToString());

			return true;
		}

		public bool IncrementValue(int increment)
		{
			int val = 0;

			if (!this.field_setup)
			{
				return false;
			}

			// increment value
			this.GetValue(ref val);
			val += increment;
			this.SetValue(val.ToString());

			return true;
		}
	}
}
