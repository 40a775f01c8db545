using System;
using System.IO;
using ProtoBuf.Meta;

/// <summary>
/// The protobuf-net model that Localization reads the language files
/// (Localizations.LocalizationData) with.
/// </summary>
public class LocalizationUpdateSerializer
{
	private readonly RuntimeTypeModel model = RuntimeTypeModel.Create();

	/// <summary>
	/// Raised when a type name written in the data has to be resolved.
	/// </summary>
	public event TypeFormatEventHandler DynamicTypeFormatting
	{
		add { model.DynamicTypeFormatting += value; }
		remove { model.DynamicTypeFormatting -= value; }
	}

	public object Deserialize(Stream source, object value, Type type)
	{
		return model.Deserialize(source, value, type);
	}
}
