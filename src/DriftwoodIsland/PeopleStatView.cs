/*
 * Writes a people count, formatted by stat type, into a text field.
 */
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using OblaVan;

namespace DriftwoodIsland
{
	public class PeopleStatView : BasicView
	{
		[SerializeField]
		private TextMeshProUGUI peopleText;
		public void SetText(int count, PeopleStatType type){
			peopleText.text = DisplayUtil.ToString (type, count);
		}
	}
}
