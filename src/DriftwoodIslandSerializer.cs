using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// The protobuf-net model that SaveLoad stores GameData and CookBook with: a RuntimeTypeModel
/// over the [ProtoContract] types of this assembly.
/// Objects of a class marked AsReferenceDefault (and of its subclasses: every Base) are
/// written once and referenced wherever else they are held, so a person in Objects, in its
/// group and in an assignment is still one object after a load or a DeepClone. protobuf-net
/// 2.4 applies AsReferenceDefault only to some kinds of member, so the constructor marks every
/// member (single, list, or dictionary value/key) that holds such a class as a reference.
/// Zero values are written too, so a constructor default never overrides a saved 0 or false.
/// </summary>
public class DriftwoodIslandSerializer
{
	private readonly RuntimeTypeModel model;

	public DriftwoodIslandSerializer()
	{
		model = RuntimeTypeModel.Create();
		model.UseImplicitZeroDefaults = false;

		List<Type> contracts = new List<Type>();
		List<Type> shared = new List<Type>();
		foreach (Type type in typeof(DriftwoodIslandSerializer).Assembly.GetTypes())
		{
			if (type.IsEnum || type.ContainsGenericParameters)
			{
				continue;
			}
			ProtoContractAttribute contract = (ProtoContractAttribute)Attribute.GetCustomAttribute(type, typeof(ProtoContractAttribute), false);
			if (contract == null)
			{
				continue;
			}
			contracts.Add(type);
			if (contract.AsReferenceDefault)
			{
				shared.Add(type);
			}
		}

		foreach (Type type in contracts)
		{
			MetaType meta = model.Add(type, true);
			if (IsShared(type, shared))
			{
				meta.AsReferenceDefault = true;
			}
		}

		foreach (Type type in contracts)
		{
			foreach (ValueMember member in model[type].GetFields())
			{
				Type held = member.ItemType ?? member.MemberType;
				// A dictionary's items are key/value pairs; marking the member makes its values
				// references (its keys follow AsReferenceDefault of their class).
				if (held.IsGenericType && held.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
				{
					held = held.GetGenericArguments()[1];
				}
				if (IsShared(held, shared))
				{
					member.AsReference = true;
				}
			}
		}
	}

	private static bool IsShared(Type type, List<Type> shared)
	{
		for (Type t = type; t != null; t = t.BaseType)
		{
			if (shared.Contains(t))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Raised when a type name written in the data has to be resolved.
	/// </summary>
	public event TypeFormatEventHandler DynamicTypeFormatting
	{
		add { model.DynamicTypeFormatting += value; }
		remove { model.DynamicTypeFormatting -= value; }
	}

	public void Serialize(Stream dest, object value)
	{
		model.Serialize(dest, value);
	}

	/// <summary>
	/// Reads a type from the stream, into value when it is not null.
	/// </summary>
	public object Deserialize(Stream source, object value, Type type)
	{
		return model.Deserialize(source, value, type);
	}

	public object DeepClone(object value)
	{
		return model.DeepClone(value);
	}
}
