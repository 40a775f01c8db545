using System.Collections.Generic;
using System.Xml;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The cost and the gain of a choice or an offer, read from the "cost" and "gain" children of
	/// an XML element: the cost's modifiers (Modifiers, and modifierDictionary by their node), its
	/// id/value/sku attributes and the gain's id/value. ShopManager fills canPay/canBuy once a
	/// frame (lastUpdate), pays the cost and applies the gain node. Not saved.
	/// </summary>
	public class CostGain
	{
		public Base origin;
		public string sku;
		public string costId;
		public string costValue;
		public string gainId;
		public string gainValue;
		public XmlNode costNode;
		public XmlNode gainNode;
		public int lastUpdate;
		public bool canPay;
		public bool canBuy;
		public List<Modifier> Modifiers;
		public Dictionary<XmlNode, Modifier> modifierDictionary;

		protected XmlNode content;

		protected CostGain()
		{
		}

		public CostGain(XmlNode content, Base origin)
		{
			Init();
			this.content = content;
			this.origin = origin;
			Prepare();
		}

		public bool HasCost { get { return costNode != null; } }

		public bool HasGain { get { return gainNode != null; } }

		public bool HasSKU { get { return !string.IsNullOrEmpty(sku); } }

		/// <summary>
		/// Empties it, so that it neither costs nor gives anything any more.
		/// </summary>
		public void Clear()
		{
			costNode = null;
			gainNode = null;
			costId = null;
			costValue = null;
			gainId = null;
			gainValue = null;
			sku = null;
			Modifiers.Clear();
			modifierDictionary.Clear();
			lastUpdate = -1;
		}

		protected void Init()
		{
			Modifiers = new List<Modifier>();
			modifierDictionary = new Dictionary<XmlNode, Modifier>();
			// No frame has checked it yet.
			lastUpdate = -1;
		}

		/// <summary>
		/// Reads the cost and the gain from content.
		/// </summary>
		protected void Prepare()
		{
			if (content == null)
			{
				return;
			}

			costNode = content.SelectSingleNode("cost");
			gainNode = content.SelectSingleNode("gain");

			if (costNode != null)
			{
				costId = Attribute(costNode, "id");
				costValue = Attribute(costNode, "value");
				sku = Attribute(costNode, "sku");

				foreach (XmlNode child in costNode.ChildNodes)
				{
					Modifier modifier = CreateModifier(child);
					if (modifier != null)
					{
						Modifiers.Add(modifier);
						modifierDictionary.Add(child, modifier);
					}
				}
			}

			if (gainNode != null)
			{
				gainId = Attribute(gainNode, "id");
				gainValue = Attribute(gainNode, "value");
			}
		}

		private static Modifier CreateModifier(XmlNode node)
		{
			if (node.NodeType != XmlNodeType.Element)
			{
				return null;
			}

			Factory factory = Collection.Factory;
			switch (node.Name)
			{
			case "itemModifier":
				return factory.CreateItemModifier(factory.CreateXMLReader(node.OuterXml));
			case "energyModifier":
				return factory.CreateEnergyModifier(factory.CreateXMLReader(node.OuterXml));
			case "skillModifier":
				return factory.CreateSkillModifier(factory.CreateXMLReader(node.OuterXml));
			}
			return null;
		}

		private static string Attribute(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute != null ? attribute.Value : null;
		}
	}
}
