using System.Xml;
using System.Xml.XPath;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// The enemy of a story fight, read from its enemy node:
	/// &lt;enemy id="person id"&gt;&lt;power max current/&gt;&lt;toughness max current/&gt;&lt;settings roll/&gt;&lt;/enemy&gt;.
	/// Its look is the person of that id; power is its fight skill, toughness its energy, and roll
	/// its share of the fight wheel.
	/// </summary>
	public class Enemy
	{
		public Person person;
		public Energy energy;
		public Skill skill;
		public float Roll;

		public Enemy(XmlNode node) : this(node.CreateNavigator())
		{
		}

		public Enemy(XPathNavigator node)
		{
			string id = node.GetAttribute("id", string.Empty);
			if (!string.IsNullOrEmpty(id)) {
				person = Collection.GetObject<Person>(id);
			}

			skill = new Skill();
			skill.Type = SkillType.FIGHT;
			skill.Max = Read(node, "power/@max");
			skill.RawCurrent = Read(node, "power/@current");

			energy = new Energy();
			energy.Max = Read(node, "toughness/@max");
			energy.RawCurrent = Read(node, "toughness/@current");

			Roll = Read(node, "settings/@roll");
		}

		private static float Read(XPathNavigator node, string path)
		{
			XPathNavigator value = node.SelectSingleNode(path);
			float result = 0f;
			if (value != null) {
				float.TryParse(value.Value, out result);
			}
			return result;
		}
	}
}
